namespace TellaDor.Services.Infraction
{
    public enum InfractionCategory { INFRACTION_SECURITY, INFRACTION_EFFICIENCY }

    /// <summary>
    /// One reported breach: which infraction, when (exercise seconds), its category, how many times so far and its text key.
    /// </summary>
    public class InfractionEventData
    {
        public int Id;
        public float Time;
        public InfractionCategory Category;
        public int Count;
        public string LocutionKey;
    }
}
