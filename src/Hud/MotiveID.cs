namespace Sims3.UI.Hud
{
    public enum MotiveID : int
    {
        /// <summary>
        /// Values 0 to 5 in this order; Count is 6.
        /// </summary>
        Hunger, // The Hunger motive
        Bladder, // The Bladder motive
        Energy, // The Energy motive
        Social, // The Social motive
        Hygiene, // The Hygiene motive
        Fun, // The Fun motive
        Count // The number elements present in this enum
    }
}
