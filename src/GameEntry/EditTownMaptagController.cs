/*
 * Turns game-entry filter choices and edit-town tool modes into sets of MaptagTypes flags and
 * passes them to the edit-town model's ShowMaptags. The constructor stores itself in a static
 * slot, which Instance reads. It also subscribes to the model's tag-change and item-selection
 * events and to the world's lot post-load callback, and each of those handlers only asks the model
 * to refresh its tags. Dispose, or the finalizer if Dispose was never called, clears the static
 * slot and removes the same three subscriptions, so Instance returns null until another controller
 * is constructed.
 */
using System;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.UI;


namespace Sims3.UI.GameEntry
{
	internal class EditTownMaptagController : IDisposable
	{
		private IEditTownModel mModel = null;
		private GameEntryFilter mFilter;

		/// <summary>
		/// Holds the most recently constructed controller; a second construction replaces it, and
		/// disposing any instance sets it to null.
		/// </summary>
		private static EditTownMaptagController sInstance = null;

		/// <summary>
		/// Responder.Instance.EditTownModel must already be available, since the model is read and
		/// subscribed to at once.
		/// </summary>
		public EditTownMaptagController()
		{
			sInstance = this;
			mModel = Responder.Instance.EditTownModel;
			mModel.MapTagsChanged += new EventHandler(OnMapTagsChanged);
			mModel.ItemSelected += new EditTownItemSelection(OnItemSelected);
			World.OnAddLotPostLoadCallback += new EventHandler(OnMapTagsChanged);
		}

		~EditTownMaptagController()
		{
			Dispose(true);
		}

		/// <summary>
		/// Shared by Dispose and the finalizer; only the explicit path suppresses finalization, so
		/// after Dispose the finalizer does not run these steps a second time.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			sInstance = null;
			mModel.MapTagsChanged -= new EventHandler(OnMapTagsChanged);
			mModel.ItemSelected -= new EditTownItemSelection(OnItemSelected);
			World.OnAddLotPostLoadCallback -= new EventHandler(OnMapTagsChanged);
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public void Dispose()
		{
			Dispose(false);
		}

		public static EditTownMaptagController Instance
		{
			get
			{
				return sInstance;
			}
		}

		/// <summary>
		/// Builds the mask group by group: each GameEntryFilter group that overlaps the filter adds
		/// its whole set of tag types. Dormitory, fraternity and sorority tags belong to both the
		/// household and community groups, so either filter bit shows them.
		/// </summary>
		public void ShowFilteredMaptags(GameEntryFilter filter)
		{
			mFilter = filter;
			MaptagTypes households =
					MaptagTypes.ActiveHousehold |
					MaptagTypes.SelectedHousehold |
					MaptagTypes.AvailableHousehold |
					MaptagTypes.Dormitory |
					MaptagTypes.SelectedDormitory |
					MaptagTypes.Fraternity |
					MaptagTypes.SelectedFraternity |
					MaptagTypes.Sorority |
					MaptagTypes.SelectedSorority;

			MaptagTypes emptyHouses =
					MaptagTypes.SelectedEmptyHouse |
					MaptagTypes.AvailableEmptyHouse |
					MaptagTypes.OwnableHouse |
					MaptagTypes.SelectedOwnableHouse;

			MaptagTypes emptyLots =
					MaptagTypes.SelectedEmptyLot |
					MaptagTypes.AvailableEmptyLot |
					MaptagTypes.OwnableLot |
					MaptagTypes.SelectedOwnableLot;

			MaptagTypes communityLots =
					MaptagTypes.SelectedCommunity |
					MaptagTypes.CommunityLot |
					MaptagTypes.BaseCamp |
					MaptagTypes.SelectedBaseCamp |
					MaptagTypes.Dormitory |
					MaptagTypes.SelectedDormitory |
					MaptagTypes.Fraternity |
					MaptagTypes.SelectedFraternity |
					MaptagTypes.Sorority |
					MaptagTypes.SelectedSorority |
					MaptagTypes.BaseCampFuture |
					MaptagTypes.SelectedBaseCampFuture;
			// Empty community lots are added only when every bit of UnlockedLots is set, unlike
			// the groups below, which need just one overlapping bit.
			if ((filter & GameEntryFilter.UnlockedLots) == GameEntryFilter.UnlockedLots)
			{
				communityLots |= MaptagTypes.EmptyCommunityLot;
			}

			MaptagTypes ownedLots =
					MaptagTypes.OwnedLot |
					MaptagTypes.SelectedOwnedLot;

			// For example, a filter overlapping only EmptyLots gives SelectedEmptyLot |
			// AvailableEmptyLot | OwnableLot | SelectedOwnableLot, and adding OwnedLots also
			// brings in OwnedLot and SelectedOwnedLot.
			MaptagTypes typeMask = ((filter & GameEntryFilter.Households) != 0 ? households : MaptagTypes.None) |
								   ((filter & GameEntryFilter.EmptyLots) != 0 ? emptyLots : MaptagTypes.None) |
								   ((filter & GameEntryFilter.EmptyHouses) != 0 ? emptyHouses : MaptagTypes.None) |
								   ((filter & GameEntryFilter.CommunityLots) != 0 ? communityLots : MaptagTypes.None) |
								   ((filter & GameEntryFilter.OwnedLots) != 0 ? ownedLots : MaptagTypes.None);

			// NotActiveLots adds the DontShowActiveEver flag on top of whatever groups were
			// chosen.
			if ((filter & GameEntryFilter.NotActiveLots) != 0)
			{
				typeMask |= MaptagTypes.DontShowActiveEver;
			}

			// When no group matched, landmarks are shown instead of passing an empty mask.
			if (typeMask == MaptagTypes.None)
			{
				typeMask = MaptagTypes.Landmarks;
			}

			mModel.ShowMaptags(typeMask);
		}

		public void ShowEmptyHousesAndLots()
		{
			mModel.ShowMaptags(MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse |
							   MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse |
							   MaptagTypes.UnavailableEmptyLot | MaptagTypes.UnavailableEmptyHouse);
		}

		/// <summary>
		/// Shows lots that can receive moved contents; EditTownMoveRotateTool sets showEmptyPorts
		/// when the source lot is a houseboat, which adds unoccupied port tags.
		/// </summary>
		public void ShowRotatableHousesAndLots(bool showEmptyPorts)
		{
			MaptagTypes flags = MaptagTypes.SelectedEmptyHouse | MaptagTypes.SelectedHousehold | MaptagTypes.SelectedCommunity |
								MaptagTypes.AvailableEmptyLot | MaptagTypes.UnavailableEmptyLot |
								MaptagTypes.OwnableLot | MaptagTypes.SelectedBaseCamp |
								MaptagTypes.SelectedOwnableHouse | MaptagTypes.SelectedOwnableLot |
								MaptagTypes.UnavailableOwnableLot | MaptagTypes.SelectedDormitory |
								MaptagTypes.SelectedFraternity | MaptagTypes.SelectedSorority |
								MaptagTypes.SelectedApartment | MaptagTypes.SelectedBaseCampFuture;

			if (showEmptyPorts)
			{
				flags |= MaptagTypes.UnoccupiedPort;
			}

			mModel.ShowMaptags(flags);
		}

		public void ShowEmptyCommunityLots()
		{
			mModel.ShowMaptags(MaptagTypes.SelectedCommunity | MaptagTypes.EmptyCommunityLot | MaptagTypes.DontShowOwnedEver);
		}

		public void ShowEmptyHousesAndCommunityLots()
		{
			mModel.ShowMaptags(MaptagTypes.SelectedEmptyLot | MaptagTypes.SelectedEmptyHouse | MaptagTypes.SelectedCommunity |
							   MaptagTypes.AvailableEmptyLot | MaptagTypes.AvailableEmptyHouse |
							   MaptagTypes.UnavailableEmptyLot | MaptagTypes.UnavailableEmptyHouse |
							   MaptagTypes.CommunityLot | MaptagTypes.EmptyCommunityLot |
							   MaptagTypes.BaseCamp | MaptagTypes.OwnableHouse | MaptagTypes.OwnableLot |
							   MaptagTypes.SelectedBaseCamp | MaptagTypes.SelectedOwnableHouse |
							   MaptagTypes.SelectedOwnableLot | MaptagTypes.UnavailableOwnableLot |
							   MaptagTypes.Dormitory | MaptagTypes.SelectedDormitory |
							   MaptagTypes.Fraternity | MaptagTypes.SelectedFraternity |
							   MaptagTypes.Sorority | MaptagTypes.SelectedSorority |
							   MaptagTypes.DontShowActiveEver | MaptagTypes.Apartment | MaptagTypes.SelectedApartment | MaptagTypes.DontShowOwnedEver | MaptagTypes.BaseCampFuture | MaptagTypes.SelectedBaseCampFuture);
		}

		public void ShowEmptyHouses()
		{
			mModel.ShowMaptags(MaptagTypes.SelectedEmptyHouse |	MaptagTypes.AvailableEmptyHouse |
							   MaptagTypes.UnavailableEmptyHouse | MaptagTypes.DontShowOwnedEver);
		}

		/// <summary>
		/// On vacation or university worlds the active household is left out and DontShowActiveEver
		/// is added, while elsewhere the active household tag is shown. Both paths then allow
		/// locked lots through the model's AllowLockedLots flag.
		/// </summary>
		public void ShowMergableHouseholds()
		{
			if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld())
			{
				mModel.ShowMaptags(MaptagTypes.SelectedHousehold | MaptagTypes.AvailableHousehold |
							       MaptagTypes.UnavailableHousehold | MaptagTypes.DontShowActiveEver);
			}
			else
			{
				mModel.ShowMaptags(MaptagTypes.ActiveHousehold | MaptagTypes.SelectedHousehold | MaptagTypes.AvailableHousehold |
							       MaptagTypes.UnavailableHousehold);
			}
			mModel.AllowLockedLots = true;
		}

		/// <summary>
		/// Public entry point to the same model refresh that the event handlers below trigger.
		/// </summary>
		public void ResetMaptags()
		{
			mModel.RefreshMaptags();
		}

		private void OnMapTagsChanged(object sender, EventArgs args)
		{
			mModel.RefreshMaptags();
		}

		/// <summary>
		/// Any selection change refreshes the tags; the selection info and its source are not used.
		/// </summary>
		private void OnItemSelected(UIBinInfo info, InfoSource source)
		{
			ResetMaptags();
		}
	}
}
