/*
 * Parameterless callback type for a change in a skill.
 */
namespace Sims3.UI.Hud
{
    public delegate void SkillChangedCallback();
}
