/*
 * Runs the edit-town tool that moves a lot's contents onto another lot as a three-state machine:
 * Idle while deselected, Selecting to pick the source, and Placing to pick the destination. Picks
 * from map tags or from the world come in through OnMaptagSelection and OnLotPick, and OnPick
 * routes them by the current state. Each state change resets the cursor, the cancel button, the
 * puck filter buttons and the map tags shown through EditTownMaptagController. A valid destination
 * hides the edit-town UI and queues PlaceTask on the simulator, which runs the place dialog's
 * rotate loop, commits or cancels the move, then returns to Selecting.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Controller;

namespace Sims3.UI.GameEntry
{
	class EditTownMoveRotateTool : EditTownTool
	{
		enum State
		{
			Idle,
			Selecting,
			Placing,
		}

		/// <summary>
		/// Created lazily by Instance and cleared in Dispose, so the next read after disposal
		/// builds a fresh tool.
		/// </summary>
		private static EditTownMoveRotateTool sInstance = null;
		private State mState;
		/// <summary>
		/// Source lot chosen in Selecting; Placing's cursor setup and PlaceTask both read it.
		/// </summary>
		private UIBinInfo mPlaceFromInfo = null;
		/// <summary>
		/// Destination recorded by OnPlace and read by PlaceTask; PlaceTask clears both lot fields
		/// when it finishes.
		/// </summary>
		private UIBinInfo mPlaceToInfo = null;
		/// <summary>
		/// Set from the moment PlaceTask is queued until it ends; while set, map-tag and world
		/// picks are ignored.
		/// </summary>
		private bool mPlacing = false;

		public static EditTownMoveRotateTool Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new EditTownMoveRotateTool();
				}
				return sInstance;
			}
		}

		public EditTownMoveRotateTool()
			: base(EditTownTool.Type.MoveRotate)
		{
			mModel = Responder.Instance.EditTownModel;
			mState = State.Idle;
		}

		public override void Dispose(bool fromDtor)
		{
			sInstance = null;
			base.Dispose(fromDtor);
		}

		public override void OnToolSelected()
		{
			ChangeState(State.Selecting);
		}

		public override void OnToolDeselected()
		{
			ChangeState(State.Idle);
		}

		private void OnStateChange(State state)
		{
			switch (state)
			{
				case State.Idle:
					EditTownTool.SetCursor(EditTownTool.CursorIDs.Default);
					EnableCancel(false);
					break;
				case State.Selecting:
					EditTownTool.SetCursor(EditTownTool.CursorIDs.MoveRotate);
					EnableCancel(true);
					EditTownMaptagController.Instance.ShowFilteredMaptags(GameEntryFilter.HouseholdsOrLots);
					// Locked lots become pickable here, but OnLotPick still refuses world picks on
					// locked lots unless World.IsEditInGameFromWBMode() is true.
					mModel.AllowLockedLots = true;
					EditTownPuck.Instance.EnableFilterButtons(true);
					break;
				case State.Placing:
					SetupPlaceCursor();
					EnableCancel(true);
					// A community source lot can only go to empty community lots; any other source
					// is offered rotatable houses and lots, plus unoccupied ports for a houseboat.
					if (mModel.FindCommunityLotBinInfo(mPlaceFromInfo.LotId) != null)
					{
						EditTownMaptagController.Instance.ShowEmptyCommunityLots();
					}
					else
					{
						EditTownMaptagController.Instance.ShowRotatableHousesAndLots(mPlaceFromInfo.IsHouseboatLot);
					}
					EditTownPuck.Instance.EnableFilterButtons(false);
					break;
			}
		}

		public override void OnMaptagSelection(ulong id, MaptagTypes maptagType, Vector2 mouseClickScreen)
		{
			if (!mPlacing)
			{
				UIBinInfo info = FindBinInfoForLot(id, maptagType);
				if (info != null)
				{
					OnPick(info);
				}
			}
		}

		/// <summary>
		/// Returns true only when the pick was used; a locked lot queues a message dialog on the
		/// simulator and returns false without a state change.
		/// </summary>
		public override bool OnLotPick(ulong id)
		{
			if (!mPlacing)
			{
				UIBinInfo info = FindBinInfoForLot(id, MaptagTypes.None);
				if (info != null)
				{
					if (mModel.IsLotLocked(info.LotId) && !World.IsEditInGameFromWBMode())
					{
						Simulator.AddObject(new OneShotFunctionTask(
							delegate
							{
								SimpleMessageDialog.Show(null,
									Responder.Instance.LocalizationModel.LocalizeString(
										"Ui/Tooltip/Maptag:Locked"),
									ModalDialog.PauseMode.PauseTask);
							}));
						return false;
					}

					OnPick(info);
					return true;
				}
			}
			return false;
		}

		public override void OnLotMouseOver(ulong id)
		{
		}

		/// <summary>
		/// A request for the current state is ignored, so reselecting the tool does not rerun the
		/// setup in OnStateChange.
		/// </summary>
		private void ChangeState(State newState)
		{
			if (newState != mState)
			{
				mState = newState;
				OnStateChange(newState);
			}
		}

		/// <summary>
		/// Picks made while Idle match neither case and are dropped.
		/// </summary>
		private void OnPick(UIBinInfo lotInfo)
		{
			switch (mState)
			{
				case State.Selecting:
					OnSelection(lotInfo);
					break;
				case State.Placing:
					OnPlace(lotInfo);
					break;
			}
		}

		/// <summary>
		/// Only a source the model reports as Valid starts placement; otherwise the tool stays in
		/// Selecting without feedback.
		/// </summary>
		private void OnSelection(UIBinInfo lotInfo)
		{
			LotValidity validity = mModel.GetLotValidity(lotInfo.LotId);
			if (validity == LotValidity.Valid)
			{
				mPlaceFromInfo = lotInfo;
				mModel.SetCurrentSelection(lotInfo, InfoSource.World);
				ChangeState(State.Placing);
			}
		}

		private void OnPlace(UIBinInfo lotInfo)
		{
			if (PuckCommon.OptionsMenuActive)
			{
				return;
			}

			mPlaceToInfo = lotInfo;

			if (mPlaceFromInfo != null)
			{
				// For an invalid destination, the warning depends on whether the source contents
				// fit there: if they do not, the too-big message is shown, otherwise the generic
				// one. Both dialogs are queued as simulator tasks.
				LotValidity validity = mModel.GetLotValidity(mPlaceToInfo.LotId);
				if (validity == LotValidity.Valid)
				{
					// The flag is set and the selection cleared before the task is queued, so
					// later picks are blocked while it runs.
					mPlacing = true;
					mModel.SetCurrentSelection(null, InfoSource.Unknown);
					EditTownController.Instance.ShowUI(false);
					Simulator.AddObject(new OneShotFunctionTask(new Function(PlaceTask), true));
				}
				else if (!mModel.LotContentsWillFit(mPlaceFromInfo, mPlaceToInfo.LotId))
				{
					Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(WarnTooBig), mPlaceFromInfo));
				}
				else
				{
					Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(WarnLotGeneric), mPlaceFromInfo));
				}
			}
		}

		/// <summary>
		/// Runs as the one-shot simulator task queued by OnPlace and returns at once if the HUD is
		/// no longer in the game-entry state.
		/// </summary>
		private void PlaceTask()
		{
			int saveApartmentID = 0;

			if (!Responder.Instance.HudModel.IsGameEntryState())
			{
				return;
			}

			Responder.Instance.EditTownModel.UpdateRoutingData();

			// Both start at Max and are passed by ref to RotateLotContents and
			// EditTownPlaceDialog.Update on each round.
			LotRotationAngle angle = LotRotationAngle.Max;
			LotPosition position = LotPosition.Max;
			ulong newLotId = mPlaceToInfo.LotId;

			// If we're porting a houseboat, we need to know how big.
			bool isPorting = mPlaceFromInfo.IsHouseboatLot && mPlaceToInfo.IsPortLot;
			if (isPorting)
			{
				// The port lot is resized to the houseboat's footprint, and the id returned
				// replaces the destination for the move.
				HouseboatSize size = HouseboatUtils.GetHouseboatSizeForLot(mPlaceFromInfo.LotSizeX, mPlaceFromInfo.LotSizeY);
				newLotId = mModel.ChangeHouseboatSizeOnPort(mPlaceToInfo.LotId, size);
			}

			// If the model refuses to begin the move, no dialog is shown and the tool just resets
			// below.
			if (mModel.BeginMoveRotateLotContents(mPlaceFromInfo, newLotId, out saveApartmentID))
			{
				mModel.RotateLotContents(ref angle, ref position);

				bool isNewWorld = (mPlaceFromInfo.LotId != mPlaceToInfo.LotId);
				EditTownPlaceDialog.Show(newLotId, saveApartmentID, isNewWorld, mPlaceToInfo.IsHouseboatLot | mPlaceToInfo.IsPortLot);
				EditTownPlaceDialog.ReturnType result = EditTownPlaceDialog.Update(ref angle, ref position);

				// Each Rotate result applies the current angle and position again and reshows the
				// dialog; any other result ends the loop, and anything but Accept cancels the
				// move.
				while (result == EditTownPlaceDialog.ReturnType.Rotate)
				{
					mModel.RotateLotContents(ref angle, ref position);
					result = EditTownPlaceDialog.Update(ref angle, ref position);
				}

				if (result == EditTownPlaceDialog.ReturnType.Accept)
				{
					mModel.EndMoveRotateLotContents();

					// Destroy the old houseboat lot once its contents have moved to another lot.
					if (mPlaceFromInfo.IsHouseboatLot && isNewWorld)
					{
						mModel.DestroyHouseboatLot(mPlaceFromInfo.LotId);
					}
				}
				else
				{
					mModel.CancelMoveRotateLotContents();

					// If we've changed the houseboat size on a port, undo it.
					if (isPorting)
					{
						mModel.ChangeHouseboatSizeOnPort(mPlaceToInfo.LotId, HouseboatSize.Max);
					}
				}
				EditTownPlaceDialog.Hide();
			}
			// The lots are cleared and Selecting restored before mPlacing is released, so picking
			// resumes with the selecting tags shown.
			mPlaceToInfo = null;
			mPlaceFromInfo = null;
			ChangeState(State.Selecting);
			mPlacing = false;
		}

		/// <summary>
		/// Prefers a thumbnail keyed by the source lot id, then one keyed by its household id,
		/// skipping an id equal to ulong.MaxValue; with neither, the merge cursor is used.
		/// </summary>
		private void SetupPlaceCursor()
		{
			if (mPlaceFromInfo.LotId != ulong.MaxValue)
			{
				EditTownTool.SetThumbnailCursor(new ResourceKey(mPlaceFromInfo.LotId, 0x436FEE4C, 0), ThumbnailSize.Large);
			}
			else if (mPlaceFromInfo.HouseholdId != ulong.MaxValue)
			{
				EditTownTool.SetThumbnailCursor(new ResourceKey(mPlaceFromInfo.HouseholdId, 0x0B3A415E, 0), ThumbnailSize.Large);
			}
			else
			{
				EditTownTool.SetCursor(EditTownTool.CursorIDs.Merge);
			}
		}

		/// <summary>
		/// Both warnings ignore their argument and pause the simulator while shown.
		/// </summary>
		private void WarnTooBig(object obj)
		{
			ILocalizationModel loc = Responder.Instance.LocalizationModel;
			string msg = loc.LocalizeString("Ui/Caption/GameEntry/EditTown:LotTooBigWarning");

			SimpleMessageDialog.Show(null, msg, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
		}

		private void WarnLotGeneric(object obj)
		{
			ILocalizationModel loc = Responder.Instance.LocalizationModel;
			string msg = loc.LocalizeString("Ui/Caption/GameEntry/EditTown:LotGenericWarning");

			SimpleMessageDialog.Show(null, msg, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
		}
	}
}
