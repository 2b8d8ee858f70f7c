/*
 * Defines maptag kinds as single bits in a ulong, so a filter can hold any mix of them. Bits 0 to
 * 39 are used, and None is the empty set. Many kinds come as a plain and a Selected pair, and the
 * DontShow and Show bits share the set to be combined with the kind bits.
 */
using System;

namespace Sims3.UI.GameEntry
{
	[Flags]
	public enum MaptagTypes : ulong
	{
		None						= 0,
		ActiveHousehold				= 1ul,
		SelectedEmptyLot			= (1ul << 1),
		SelectedEmptyHouse			= (1ul << 2),
		SelectedHousehold			= (1ul << 3),
		SelectedCommunity			= (1ul << 4),
		AvailableEmptyLot			= (1ul << 5),
		AvailableEmptyHouse			= (1ul << 6),
		AvailableHousehold			= (1ul << 7),
		UnavailableEmptyLot			= (1ul << 8),
		UnavailableEmptyHouse		= (1ul << 9),
		UnavailableHousehold		= (1ul << 10),
		Landmarks					= (1ul << 11),
		CommunityLot				= (1ul << 12),
		EmptyCommunityLot			= (1ul << 13),
		BaseCamp					= (1ul << 14),
		OwnableHouse				= (1ul << 15),
		OwnableLot					= (1ul << 16),
		OwnedLot					= (1ul << 17),
		SelectedBaseCamp			= (1ul << 18),
		SelectedOwnableHouse		= (1ul << 19),
		SelectedOwnableLot			= (1ul << 20),
		SelectedOwnedLot			= (1ul << 21),
		UnavailableOwnableLot		= (1ul << 22),
		Dormitory					= (1ul << 23),
		SelectedDormitory			= (1ul << 24),
		Fraternity					= (1ul << 25),
		SelectedFraternity			= (1ul << 26),
		Sorority					= (1ul << 27),
		SelectedSorority			= (1ul << 28),
		DontShowActiveEver			= (1ul << 29),
		Apartment					= (1ul << 30),
		SelectedApartment			= (1ul << 31),
		/// <summary>
		/// DivingLot is bit 32, the first above the 32-bit range, so storing these values in an int
		/// or uint loses it and every later bit.
		/// </summary>
		DivingLot					= (1ul << 32),
		DontShowOwnedEver			= (1ul << 33),
		UnoccupiedPort				= (1ul << 34),
		DontShowMismatchedHouseboatLots = (1UL << 35),
		ShowHiddenIslands			= (1UL << 36),
		DontShowDivingOrPortLots	= (1UL << 37),
		BaseCampFuture				= (1UL << 38),
		SelectedBaseCampFuture		= (1UL << 39),
		/// <summary>
		/// Last equals SelectedBaseCampFuture, 1ul &lt;&lt; 39, a single bit and not a mask of all
		/// the kinds.
		/// </summary>
		Last						= SelectedBaseCampFuture
	};
}
