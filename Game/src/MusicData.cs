/*
 * Table row for one music track. It holds display data, a MIDI path, scoring limits and a sound
 * action name, from which the play and stop action names are built.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class MusicData : GenericElement<string>
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Artist { get; set; }

        public string Image { get; set; }

        public string MidiPath { get; set; }
        
        public string ActionName { get; set; }

        public string Container { get; set; }

        public int MaxScore { get; set; }

        public int MaxTrophiesPerPlayer { get; set; }

        public string StartActionName
        {
            get
            {
                // Example: ActionName "track1" gives "play_track1" here and "stop_track1" below. A
                // null ActionName gives just "play_".
                return "play_" + ActionName;
            }
        }
        
        public string StopActionName
        {
            get
            {
                return "stop_" + ActionName;
            }
        }
    }
}
