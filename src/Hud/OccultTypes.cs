/*
 * Occult kinds as bit flags, one bit each from Mummy at 0x1 to TimeTraveler at 0x2000, so several
 * combine with bitwise OR; None is 0.
 */
using System;

namespace Sims3.UI.Hud
{
    [Flags]
    public enum OccultTypes : uint
    {
        None = 0,
        Mummy = 1,
        Frankenstein = 2,
        Vampire = 4,
        ImaginaryFriend = 8,
        Unicorn = 0x10,
        Genie = 0x20,
        Werewolf = 0x40,
        Ghost = 0x80,
        Fairy = 0x100,
        Witch = 0x200,
        PlantSim = 0x400,
        Mermaid = 0x800,
        Robot = 0x1000,
        TimeTraveler = 0x2000
    }
}
