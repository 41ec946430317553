namespace Game.Components.Online
{
    /// <summary>
    /// A made-up player, as the names service answers it (its field names are the service's).
    /// </summary>
    public class FakeUser
    {
        public string name;
        public string surname;
        public string gender;
        public string region;
        public string photo;

        public string Name => name;

        /// <summary>
        /// The picture that the service gives with its extra data; null without.
        /// </summary>
        public string Avatar => photo;

        public override string ToString()
        {
            return name + " " + surname + " (" + gender + ", " + region + ")";
        }
    }
}
