using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A user's storage profile, split in sections that are loaded and saved on their own: the
    /// standard section (the profile's top-level fields) and the game's own section.
    /// </summary>
    public class Profile
    {
        public const string StandardSectionKey = "standard";

        readonly Dictionary<string, ProfileSection> sections = new Dictionary<string, ProfileSection>();

        public Profile(Session session, Credential credential)
        {
            Session = session;
            Credential = credential;
        }

        public Session Session { get; }

        public Credential Credential { get; }

        /// <summary>
        /// The section made under key, or null when none was made yet.
        /// </summary>
        public T GetProfileSection<T>(string key) where T : ProfileSection
        {
            lock (sections)
            {
                return sections.TryGetValue(key, out ProfileSection section) ? section as T : null;
            }
        }

        /// <summary>
        /// The standard section, loaded on first use.
        /// </summary>
        public async Task<StandardProfile> GetStandardProfile(CancellationToken ct)
        {
            StandardProfile section;
            lock (sections)
            {
                section = GetProfileSection<StandardProfile>(StandardSectionKey);
                if (section == null)
                {
                    section = new StandardProfile(this, StandardSectionKey);
                    sections[StandardSectionKey] = section;
                }
            }
            await section.EnsureLoaded(ct);
            return section;
        }

        /// <summary>
        /// The game's section of type T (made with T's (Profile) constructor), loaded on first use.
        /// </summary>
        public async Task<T> GetGameProfile<T>(CancellationToken ct) where T : ProfileSection
        {
            T section;
            lock (sections)
            {
                section = sections.Values.OfType<T>().FirstOrDefault();
                if (section == null)
                {
                    section = (T)SuperActivator.CreateInstance(typeof(T), this);
                    sections[section.Key] = section;
                }
            }
            await section.EnsureLoaded(ct);
            return section;
        }
    }
}
