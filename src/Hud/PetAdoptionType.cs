/*
 * Ways to acquire a pet as byte values: adopt, buy a horse or breed a mare.
 */
namespace Sims3.UI.Hud
{
    public enum PetAdoptionType : byte
    {
        Adopt = 0x00,
        BuyHorse = 0x01,
        BreedMare = 0x02,
    }
}
