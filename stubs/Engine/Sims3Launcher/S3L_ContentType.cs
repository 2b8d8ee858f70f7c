// Stand-in for the host: kind of content the launcher downloads.
namespace Sims3Launcher
{
	public enum S3L_ContentType
	{
		CD_INVALID,
		CD_FEATURED_WORLD,
		CD_MAIN_MENU_SET,
		EP2,
		EP3
	}
}
