/*
 * Internal world file bits stored in a short: 1, 2 and 4, with None as 0.
 */
namespace Sims3.UI.GameEntry
{
	internal enum WorldFileMetadataFlags : short
	{
		None				=	0,
		EpDefault			=	1,
		Fsi					=	2,
		PreferredFsi		=	4,
	}
}
