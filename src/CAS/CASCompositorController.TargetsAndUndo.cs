/*
 * Drives the design tool's material and pattern editing: the bin buttons, picking which object is
 * being designed, an undo/redo history of design objects, the per-row material skewer, and writing
 * materials and colors into the current preset. SetTargetObject builds a CompositorObject and
 * passes it to SetNewDesignObject, which records it in mUndoRedoQueue and makes it
 * mCurrentDesignObject with its preset in mCurrentPreset. DoUpdateMaterialSkewerThumbnails then
 * fills mMaterialsRedirector, mapping each of up to four skewer rows to the pattern variable names
 * it stands for. ApplyMaterial and ApplyColor read a row's list and write into every variable in
 * it, committing the preset once, on the last write. Slow work is queued as one-shot simulator
 * tasks instead of running inside the click handlers.
 */
namespace Sims3.UI.CAS
{
	using Sims3.Metadata;
	using Sims3.UI;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.CustomContent;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	public partial class CASCompositorController : Window

	{

		/// <summary>
		/// The selected bin tag takes one of three paths: a Complate is converted directly; no
		/// selection falls back to the current preset's pattern for the selected skewer row; any
		/// other tag is cast to ResourceKey and loaded as a ColorInfo. Sharing always runs later as
		/// a one-shot task.
		/// </summary>
		void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			if (Enabled)
			{
				object selectedItem = mMaterialsWindowGrid.SelectedTag;
				Sims3.Metadata.Complate complate = selectedItem as Sims3.Metadata.Complate;

				if (complate != null)
				{
					Simulator.AddObject(new OneShotFunctionWithParams(ShareColorInfo, CompositorUtil.ComplateToColorInfo(complate)));
				}
				else if (selectedItem == null)
				{
					// A skewer row can stand for several pattern variables that were merged as
					// identical, so the first name is enough to reach the row's pattern.
					List<string> patternVariables = mMaterialsRedirector[MaterialSkewerSelectedPattern];
					string patternVar = patternVariables[0];
					complate = mCurrentPreset.Value[patternVar];
					Simulator.AddObject(new OneShotFunctionWithParams(ShareColorInfo, CompositorUtil.ComplateToColorInfo(complate)));
				}
				else
				{
					ResourceKey resKey = (ResourceKey)selectedItem;
					Sims3.Metadata.ColorInfo colorInfo = Sims3.Metadata.ColorInfo.FromResourceKey(resKey);
					Simulator.AddObject(new OneShotFunctionWithParams(ShareColorInfo, colorInfo));
				}
			}
		}


		/// <summary>
		/// Complate tags leave the handler before anything else happens. A ResourceKey is deleted
		/// only when it is a user preset, and the bin is then rebuilt from scratch.
		/// </summary>
		void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs args)

		{

			if (Enabled )

			{
				object selectedItem = mMaterialsWindowGrid.SelectedTag;

				if (selectedItem is Complate)
					return;
				if (selectedItem != null)
				{
					ResourceKey resKey = (ResourceKey)selectedItem;
					if (ObjectDesigner.IsUserColorInfoPreset(resKey))
					{
						ColorInfo.DeletePreset(resKey);

						Scrollbar bar = mMaterialsWindowGrid.VScrollbar;
						// The scroll position is stored in mSavedScrollpoint before Clear discards
						// the grid contents.
						mSavedScrollpoint = bar.Value;
						mMaterialsWindowGrid.Clear();

						PopulateMaterialsBinGrid();
					}
				}
				// This runs whether or not anything was deleted. ClearFutureQueue resets
				// mUndoOnDelete to false, so the flag lasts only until the next new design object.
				if (mUndoOnDelete)
				{
					mCurrentDesignObject.Undo();
					Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerThumbnailsTask));
				}
			}
		}

		/// <summary>
		/// The selected row's pattern is turned into a ColorInfo and passed to the same helper the
		/// bin's drag-drop path uses, on a one-shot task.
		/// </summary>
		void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			if (Enabled)
			{
				List<string> patternVariables = mMaterialsRedirector[MaterialSkewerSelectedPattern];
				string patternVar = patternVariables[0];
				Complate complate = mCurrentPreset.Value[patternVar];
				ColorInfo colorInfo = CompositorUtil.ComplateToColorInfo(complate);
				Simulator.AddObject(new OneShotFunctionWithParams(OnMaterialsWindowGridDragDropHelper, colorInfo));
			}
		}

		/// <summary>
		/// Works like save, except the ColorInfo is flagged as a favorite and tagged with the
		/// content type last chosen (mLastSelectedType).
		/// </summary>
		void OnFavoriteButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			if (Enabled)
			{
				List<string> patternVariables = mMaterialsRedirector[MaterialSkewerSelectedPattern];

				string patternVar = patternVariables[0];

				Complate complate = mCurrentPreset.Value[patternVar];

				ColorInfo colorInfo = CompositorUtil.ComplateToColorInfo(complate);
				colorInfo.Favorite = true;
				colorInfo.FavoriteContentType = mLastSelectedType;
				Simulator.AddObject(new OneShotFunctionWithParams(OnMaterialsWindowGridDragDropHelper, colorInfo));

			}
		}

		void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			bool custom;
			// The save button's enabled state is reused as the custom filter flag when the bin is
			// repopulated.
			custom = mMaterialsSaveButton.Enabled;
			mMaterialsWindowGrid.Clear();

			PopulateMaterialsBinGrid(custom);
		}

		public void ShowAll(bool show)

		{

			Visible = show ;

		}



		public void CancelDrag() 

		{

			// Does nothing unless a drag is in progress.
			if (mDragType != DragType.None) CancelDragDrop() ;

		}



		/// <summary>
		/// Removes every redo entry after mUndoRedoIndex, disposing each one before it leaves the
		/// list. Example: with 5 entries and index 2, entries 3 and 4 are disposed and
		/// RemoveRange(3, 2) runs. When the index is already the last entry, nothing is removed.
		/// </summary>
		public void ClearFutureQueue() 

		{

			mUndoOnDelete = false ;

			int count = mUndoRedoQueue.Count ;

			if (mUndoRedoIndex < count-1) 

			{

				for (int i = mUndoRedoIndex+1 ; i < count ; ++i) mUndoRedoQueue[i].Dispose() ; 

				mUndoRedoQueue.RemoveRange(mUndoRedoIndex+1, count-(mUndoRedoIndex+1));
 

			}

		}



		/// <summary>
		/// Returns false only when the new object has no preset dictionary while a
		/// transfer-on-reentry is pending; in that case an error dialog is queued and no state
		/// changes. Otherwise it drops any redo entries and then either appends the object, or
		/// replaces the current non-undoable entry, or steps back onto the previous entry when the
		/// new object is the same as it. Example: with queue [A, B], B not undoable, and a new
		/// object the same as A, the index becomes 0, A becomes current and ClearFutureQueue drops
		/// B.
		/// </summary>
		bool SetNewDesignObject(CompositorObject newDesignObject)

		{

			KeyValuePair<string, Dictionary<string, Complate>> newPreset = newDesignObject.Patterns ;

			if (newPreset.Value == null && mTriggerTransferOnReentry ) 

			{

				Simulator.AddObject(new OneShotFunctionTask(delegate () { SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle/Error:Error"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle/Error:BadPreset"), ModalDialog.PauseMode.PauseTask); ;})) ;

				return false; 

			}



			ClearFutureQueue() ;



			// An object matching what is already being designed leaves the queue and current
			// object untouched, but the method still reports success.
			if (newDesignObject.MatchesCurrent()) return true ;

 

			// An undoable current object keeps its own history entry, so the new object becomes a
			// new entry at the end. A non-undoable current entry is overwritten instead.
			if (mCurrentDesignObject == null || mCurrentDesignObject.Undoable) 

			{

				mUndoRedoQueue.Add(newDesignObject);

				mUndoRedoIndex = mUndoRedoQueue.Count-1 ;

			}

			else 

			{

				if (mUndoRedoQueue.Count > 1 && newDesignObject.IsSame(mUndoRedoQueue[mUndoRedoQueue.Count-2])) 

				{

					mUndoRedoIndex -- ;

					mCurrentDesignObject.EndDesign(true) ;

					// In this branch the current object becomes the earlier queue entry rather
					// than newDesignObject, while the preset still comes from newDesignObject.
					mCurrentDesignObject = mUndoRedoQueue[mUndoRedoQueue.Count-2] ;

					mCurrentPreset = newPreset ;

					mMaterialsSkewerCollapsed = false ;

					ClearFutureQueue() ;

					return true ;

				}

				else mUndoRedoQueue[mUndoRedoQueue.Count-1] = newDesignObject ;

			}



			// The outgoing object is ended before it is replaced. Clearing
			// mMaterialsSkewerCollapsed makes the next skewer rebuild give every pattern variable
			// its own row, because duplicates merge only while it is true.
			if (mCurrentDesignObject != null) mCurrentDesignObject.EndDesign(true) ;

			mCurrentDesignObject = newDesignObject;

			mCurrentPreset = newPreset ;

			mMaterialsSkewerCollapsed = false ;



			return true ;

		}



		/// <summary>
		/// Every convenience overload defaults materialSelected to 0, flood to false and the return
		/// state to Clothing unless given.
		/// </summary>
		public void SetTargetObject(object targetObject, CASMidState toReturnTo)

		{

			SetTargetObject(targetObject, 0, false, toReturnTo);

		}



		public void SetTargetObject(object targetObject)

		{

			SetTargetObject(targetObject, 0) ;

		}



		public void SetTargetObject(object targetObject, bool flood)

		{

			SetTargetObject(targetObject, 0, flood, CASMidState.Clothing) ;

		}



		public void SetTargetObject(object targetObject, int materialSelected)

		{

			SetTargetObject(targetObject, materialSelected, false, CASMidState.Clothing) ;

		}



		/// <summary>
		/// A null target skips the mode setup and goes straight to CreateCompositorObject. When no
		/// object can be built, the current design is finalized and highlighting is reset to All.
		/// </summary>
		public void SetTargetObject(object targetObject, int materialSelected, bool flood, CASMidState toReturnTo)

		{

			if (targetObject != null)

			{

				// Because && binds tighter than ||, the call is ignored either while the current
				// object is processing or whenever the controller is disabled.
				if (mCurrentDesignObject != null && mCurrentDesignObject.Processing || !Enabled) 

				{

					return;

				}



				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.ClickingOnTextureCompositor);



				// On first use, edit mode is entered before StartupInit runs, preferring the event
				// that carries the return state. Later calls re-enter edit mode only when the
				// transfer dialog, full design mode and the materials bin are all not showing.
				if (!mbStartupInited)

				{

					DesignModeToolActiveOrStarting = true;

					if (EnterFullEditModeWithParam != null)

						EnterFullEditModeWithParam(toReturnTo) ;

					else if (EnterFullEditMode != null)

						EnterFullEditMode() ;



					StartupInit();

				}

				else if ( !mTransferDialogWindow.Visible && !mFullDesignMode )

				{

					if ( !mMaterialsBinWindow.Visible && EnterFullEditMode != null )

					{

						DesignModeToolActiveOrStarting = true;

						if (EnterFullEditModeWithParam != null)

							EnterFullEditModeWithParam(toReturnTo) ;

						else

							EnterFullEditMode() ;

					}

				}



				UpdateUndoRedo() ;

			}

			

			CompositorObject newDesignObject = CreateCompositorObject(targetObject);



			if (newDesignObject != null) 

			{

				// Picking the same object again only changes which skewer row is selected. The
				// skewer is refreshed only if that row index differs from
				// mLastSkewerMaterialSelected.
				if (newDesignObject.MatchesCurrent()) 

				{

					if (materialSelected != mLastSkewerMaterialSelected )

					{

						mLastSkewerMaterialSelected = materialSelected;

						// Enabled is cleared, so every handler here that checks it does nothing
						// until it is set again.
						Enabled = false ;

						Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerTask)) ;

					}

					return ;

				}

				

				// The previous design is asked to finalize before it is swapped out. With no
				// previous design, a CAS object instead asks the CAS model to finalize committing
				// its preset to the part.
				if (mCurrentDesignObject != null)

				{

					Audio.StartSound("ui_style_choose");

					mCurrentDesignObject.RequestFinalize() ;

				}

				else if (newDesignObject is CASCompositorObject)

				{

					Responder.Instance.CASModel.RequestFinalizeCommitPresetToPart() ;

				}



				if (SetNewDesignObject(newDesignObject)) 

				{

					newDesignObject.Flood = flood ;



					mLastSkewerMaterialSelected = materialSelected;

					// After a successful swap the controller is disabled, the preset grid is
					// emptied, and the skewer rebuild is queued.
					Enabled = false;

					mPresetGrid.Clear() ;

					Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerTask)) ;

				}

				else if ( mCurrentDesignObject == null )

				{

					// When the switch was rejected and nothing was being designed, edit mode is
					// left again.
					DesignModeToolActiveOrStarting = false ;

					if (ExitFullEditMode != null )

					{

						ExitFullEditMode() ;

					}



				}

			}

			else if (mCurrentDesignObject != null)

			{

				mCurrentDesignObject.RequestFinalize() ;

				Responder.Instance.CASModel.HighlightMode = CASHighlightModes.All;

			}

		}



		/// <summary>
		/// The short overloads default materialIndex to 0 and flood to false.
		/// </summary>
		public bool SetSecondaryTargetObject(object targetObject)

		{

			return SetSecondaryTargetObject(targetObject, 0, false) ;

		}



		public bool SetSecondaryTargetObject(object targetObject, bool flood)

		{

			return SetSecondaryTargetObject(targetObject, 0, flood) ;

		}



		public bool SetSecondaryTargetObject(object targetObject, int materialIndex)

		{

			return SetSecondaryTargetObject(targetObject, materialIndex, false);

		}



		/// <summary>
		/// In full design mode the target is forwarded, unless the transfer dialog is open, in
		/// which case the call is ignored. Outside full design mode the target is never changed,
		/// and the result is false only when no design object is current.
		/// </summary>
		public bool SetSecondaryTargetObject(object targetObject, int materialIndex, bool flood)

		{

			if (mFullDesignMode) 

			{

				if (mbStartupInited && mTransferDialogWindow.Visible) 

				{

					return true ;

				}

				SetTargetObject(targetObject, materialIndex, flood, CASMidState.Clothing);



				return true ;

			}

			else if ( mCurrentDesignObject!=null ) return true ;



			return false ;

		}



		/// <summary>
		/// Undo is tried on the current object first. When that object has no steps left, it is
		/// ended and the previous queue entry becomes current and is asked in turn. Example: with
		/// queue [A, B] at index 1 and B.Undo failing, B is ended, the index becomes 0 and A.Undo
		/// is tried. Reaching index 0 with nothing left returns without a sound or a refresh.
		/// </summary>
		public void Undo() 

		{
			if (mCurrentDesignObject.Processing)
				return;

			{

				bool needUpdate = false ;

				while (!mCurrentDesignObject.Undo()) 

				{

					if (mUndoRedoIndex == 0) return ;

					mCurrentDesignObject.EndDesign(true) ;

					mCurrentDesignObject = mUndoRedoQueue[mUndoRedoIndex = mUndoRedoIndex-1] ;



					needUpdate = true ;

				}



				Audio.StartSound("ui_undo");

				// A change of design object needs the full skewer rebuild, because the rows may
				// differ. An undo within the same object only needs new thumbnails.
				if (needUpdate)

					Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerTask)) ;

				else Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerThumbnailsTask)) ;

			}

		}



		/// <summary>
		/// Mirrors Undo, moving forward through the queue and stopping at its last entry.
		/// </summary>
		public void Redo()

		{
			if (mCurrentDesignObject.Processing)
				return;

			{

				bool needUpdate = false ;

				while (!mCurrentDesignObject.Redo())

				{

					if (mUndoRedoIndex == mUndoRedoQueue.Count-1) return ;

					mCurrentDesignObject.EndDesign(true) ;

					mCurrentDesignObject = mUndoRedoQueue[mUndoRedoIndex = mUndoRedoIndex+1] ;

					needUpdate = true ;

				}



				Audio.StartSound("ui_redo");

				if (needUpdate)

					Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerTask)) ;

				else Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerThumbnailsTask)) ;


			}

		}



		void UpdateUndoRedo()

		{

			mUndoButton.Enabled = Undoable ;

			mRedoButton.Enabled = Redoable ;

		}



		void OnUndoClick(WindowBase sender, UIButtonClickEventArgs args)

		{

			Undo() ;

			// Marking the click handled stops it from being processed further.
			args.Handled = true ;

		}



		void OnRedoClick(WindowBase sender, UIButtonClickEventArgs args)

		{

			Redo() ;

			args.Handled = true ;

		}



		internal void UpdateMaterialSkewerThumbnails()

		{

			Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerThumbnailsTask)) ;

		}



		/// <summary>
		/// Rebuilds the skewer rows from the preset's top-level complate (found under
		/// mCurrentPreset.Key). Pattern variables are skipped when their enabled attribute names a
		/// value that does not parse as true, or when ValidVariable rejects them. While the skewer
		/// is collapsed, a variable whose complate matches an existing row is appended to that
		/// row's redirector list instead of getting its own row.
		/// </summary>
		internal void DoUpdateMaterialSkewerThumbnails()

		{

			// The selection stays -1 unless at least one row is filled.
			MaterialSkewerSelectedPattern = -1;

			int variablePatternIndex = 0;

			int patternCount = 0;

			Dictionary<string, Complate> preset = mCurrentPreset.Value;

			int kvpIndex = 0;

			string key = mCurrentPreset.Key;

			Complate complate = null;

			// The old row count is kept so the collapse and expand sounds play only when the count
			// actually changed.
			int prevNum = mNumTextureChannels;



			for (int i = 0; i < 4; ++i )

			{

				mMaterialsRedirector[i].Clear();

			}



			if (preset != null && preset.TryGetValue(key, out complate))

			{

				foreach (Complate.Variable variable in complate.Variables)

				{

					if (variable.Type == Complate.Variable.Types.Pattern)

					{

						string variableName = variable.Name;



						string enabled = variable[Complate.kEnabledAttribute];

						if (enabled != String.Empty)

						{

							enabled = complate[enabled];

							bool isEnabled = false;



							if (!bool.TryParse(enabled, out isEnabled) || !isEnabled)

							{

								continue;

							}

						}



						if (ValidVariable(variableName))

						{

							Complate thisComplate = preset[variableName];

							bool duplicate = false;



							// During this loop each row's Tag temporarily holds its Complate for
							// comparison; it is replaced by the row's variable list further down.
							for (int p = 0; p < variablePatternIndex; ++p)

							{

								Complate compareComplate = mMaterialsSkewerPatternWindow[p].Tag as Complate;



								if (compareComplate != null && SameComplate(thisComplate, compareComplate) && mMaterialsSkewerCollapsed)

								{



									// patternCount numbers every accepted variable, merged or not,
									// and the row holding the variable numbered
									// mLastSkewerMaterialSelected becomes the selection. Example:
									// collapsed, with V1, V2 and V3 where V3 matches V1, the rows
									// are [V1, V3] and [V2]; a selection of 2 resolves to row 0.
									if (patternCount == mLastSkewerMaterialSelected)

									{

										kvpIndex = p;

									}

									mMaterialsRedirector[p].Add(variableName);



									duplicate = true;

									break;

								}



								// This assignment runs only while p < variablePatternIndex, so the
								// first row relies on kvpIndex starting at 0.
								if (patternCount == mLastSkewerMaterialSelected)

								{

									kvpIndex = variablePatternIndex;

								}

							}

							if (!duplicate)

							{

								mMaterialsRedirector[variablePatternIndex].Add(variableName);

							}

							++patternCount;



							if (!duplicate)

							{

								uint patternId = 0;



								// A complate with no processed parts is processed before a texture
								// compositor is built from it.
								if (thisComplate.ProcessedParts.Length == 0)

								{

									thisComplate.Process();

								}



								TextureCompositor compositor = thisComplate.CreateTextureCompositor(null, null, 0);



								if (compositor != null)

								{

									byte[] data = compositor.ExportData(null, null, null);

									ObjectDesigner.SetNewPattern(variableName, data);

									ObjectDesigner.UpdateTextures();

									// This waits for the designer's textures by yielding the
									// simulator task. The controller can be torn down meanwhile,
									// hence the Instance check after the wait.
									while (ObjectDesigner.IsProcessing)

									{

										Simulator.Sleep(0);

									}



									if (Instance == null)

									{

										return;

									}



									string swatch = variableName + "_swatch";



									// The thumbnail id is derived from the category, the variable
									// name plus "_swatch", and the exported data. Without a
									// compositor, the key's instance id is used instead.
									patternId = CompositorUtil.GetPatternThumbnail(thisComplate.Category, swatch, data);



								}

								else

								{

									patternId = CompositorUtil.GetPatternThumbnail(thisComplate.Category, thisComplate.Key.InstanceId, null);

								}



								Window thumbnail = mMaterialsSkewerPatternWindow[variablePatternIndex];

								if (thumbnail != null && patternId != 0)

								{

									thumbnail.Visible = true;

									if (mDebugTooltips)

									{

										mMaterialsSkewerPatternButton[variablePatternIndex].TooltipText = thisComplate.Name;

									}

									ImageDrawable drawable = thumbnail.Drawable as ImageDrawable;

									drawable.Image = new UIImage(patternId);

									thumbnail.Invalidate();

								}

								mMaterialsSkewerPatternWindow[variablePatternIndex].Tag = thisComplate;

								++variablePatternIndex;

								// Filling stops when every skewer window is used.
								if (variablePatternIndex == mMaterialsSkewerPatternWindow.Length)

								{

									break;

								}

							}

						}

					}

				}

			}

			// Rows in use get their variable list as Tag, which ApplyMaterial and ApplyColor rely
			// on.
			mNumTextureChannels = Math.Min(variablePatternIndex, 4);



			for (int i = 0; i < mNumTextureChannels; ++i)

			{

				mMaterialsSkewerPatternWindow[i].Tag = mMaterialsRedirector[i];

				mMaterialsSkewerPatternButton[i].Enabled = true;

				mTransferButtons[i].Visible = true;

				



				// Brackets show only when there is more than one row; the collapse icon shows only
				// on rows that merged several variables.
				if (mNumTextureChannels > 1)

				{

					mMaterialInsertionBrackets[i].Visible = true;

				}

				else

				{

					mMaterialInsertionBrackets[i].Visible = false;

				}



				if (mMaterialsRedirector[i].Count > 1)

				{

					mMaterialsSkewerCollapseIcon[i].Visible = true;

				}

				else

				{

					mMaterialsSkewerCollapseIcon[i].Visible = false;

				}

			}



			// Unused rows are disabled and show mNoMaterialImage. The bracket just past the last
			// used row stays visible, and bracket 4 shows only when all four rows are used.
			// Example: with 2 rows, brackets 0–2 show and brackets 3–4 are hidden.
			for (int i = mNumTextureChannels; i < 4; ++i)

			{

				mMaterialsSkewerCollapseIcon[i].Visible = false;

				mMaterialsSkewerPatternButton[i].Enabled = false;

				ImageDrawable drawable = mMaterialsSkewerPatternWindow[i].Drawable as ImageDrawable;



				if (drawable != null)

				{

					drawable.Image = mNoMaterialImage;

					mMaterialsSkewerPatternWindow[i].Invalidate();

				}



				if (i == mNumTextureChannels && mNumTextureChannels > 1)

				{

					mMaterialInsertionBrackets[i].Visible = true;

				}

				else

				{

					mMaterialInsertionBrackets[i].Visible = false;

				}

				mTransferButtons[i].Visible = false;

			}

            if (4 == mNumTextureChannels)

            {
				mMaterialInsertionBrackets[4].Visible = true;

            }

            else
            {
				mMaterialInsertionBrackets[4].Visible = false;
			}

			// With no usable pattern the preset is treated as bad: a mask and pointer are shown
			// and saving is disabled.
			if (mNumTextureChannels > 0)

			{

				MaterialSkewerSelectedPattern = kvpIndex;

				mBadPresetMask.Visible = false;

				mBadPresetHelperPointer.Visible = false;
			}

			else

			{

				mBadPresetMask.Visible = true;

				mBadPresetHelperPointer.ControlId = 0x15006;

				mBadPresetHelperPointer.Visible = true;

				mMaterialsSaveButton.Enabled = false;



			}

			// The sound plays only after a collapse click, and only if the row count moved in the
			// matching direction.
			if (mCollapseClicked)

			{

				if (mMaterialsSkewerCollapsed)

				{

					if (prevNum > mNumTextureChannels)

					{

						Audio.StartSound("ui_style_pattern_collapse");

					}

				}

				else

				{



					if (prevNum < mNumTextureChannels)

					{

						Audio.StartSound("ui_style_pattern_expand");

					}

				}

			}



			mCollapseClicked = false;



			if (mCurrentDesignObject != null)

			{

				mCurrentDesignObject.LinkParts() ;

			}

		}



		/// <summary>
		/// Writes one color slot of a pattern. It optionally mirrors the color into the popup
		/// swatches, regenerates the row thumbnail and commits the whole current preset. Color
		/// components run from 0 to 1 and are scaled to 0–255 by truncation, so 0.5 becomes 127.
		/// </summary>
		void UpdatePatternColor(Complate pattern, string patternVar, int index, Vector3 color, int colorThumbnailIndex, Window patternThumbnail, bool finalize, bool requestUpdate)

		{

			CompositorUtil.SetPatternColor(pattern, index, color);



			if (colorThumbnailIndex >= 0)

			{

				Window colorThumbnail = mColorsPopupWindow[colorThumbnailIndex];

				if (colorThumbnail != null)

				{

					Sims3.SimIFace.Color kColor = new Sims3.SimIFace.Color((int)(color.x * 255), (int)(color.y * 255), (int)(color.z * 255), 255);



					mMultiColorsThumb[colorThumbnailIndex].ShadeColor = kColor;



					// Swatches past the pattern's last color copy that last color. Example: with 2
					// pattern colors and index 1, swatches 1, 2 and 3 all get it.
					if (colorThumbnailIndex == mNumPatternColors - 1)

					{

						for (int i = colorThumbnailIndex; i < 4; ++i)

						{

							mMultiColorsThumb[i].ShadeColor = kColor;

						}

					}



					// The popup window itself is tinted only for multi-color patterns.
					if (mNumPatternColors > 1)

					{

						colorThumbnail.ShadeColor = kColor;

						colorThumbnail.Invalidate();

					}



				}

			}



			if (patternThumbnail != null)

			{

				uint resourceID = 0;



				TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);



				if (compositor != null)

				{

					byte[] data = compositor.ExportData(null, null, null);

					ObjectDesigner.SetNewPattern(patternVar, data);

					ObjectDesigner.UpdateTextures();



					string swatch = patternVar + "_swatch";



					resourceID = CompositorUtil.GetPatternThumbnail(pattern.Category, swatch, data);

				}



				// Without a compositor, resourceID stays 0 and the image is set from that id.
				ImageDrawable drawable = patternThumbnail.Drawable as ImageDrawable;

				drawable.Image = new UIImage(resourceID);

				patternThumbnail.Invalidate();



			}

			// Callers pass requestUpdate only on their final write, so a whole batch of edits
			// produces one commit.
			if ( requestUpdate ) mCurrentDesignObject.CommitPreset(mCurrentPreset, finalize);

		}



		void StartTransferTask()

		{

			// The flag is cleared before the dialog starts, so a pending transfer starts at most
			// once.
			if (mTriggerTransferOnReentry )

			{

				mTriggerTransferOnReentry = false ;

				StartTransferDialog() ;

			}

		}



		void ShowMaterialSkewer()

		{

			for (int i = 0; i < mMaterialsSkewerPatternWindow.Length; ++i)

			{

				Window thumbnail = mMaterialsSkewerPatternWindow[i];



				// The dragged row stays shaded only while the drag's source object is still the
				// one being designed.
				if (i == mDraggedPatternIndex && mDraggedPatternObject.MatchesCurrent())

				{

					thumbnail.ShadeColor = kDraggedPatternShadeColor;

				}

				else

				{

					thumbnail.ShadeColor = kNormalPatternShadeColor;

				}

			}

		}



		CASPart GetCurrentPart(BodyTypes bodyType)

		{

			List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(bodyType);

			// When nothing of that body type is worn, the shared invalid part is returned instead
			// of null.
			if (parts.Count > 0) return parts[0] ;

			return mInvalidCasPart ;

		}



		public CASPart GetPartFromCASId(int CASId)

		{

			// The int is reinterpreted through uint as a BodyTypes value; None maps straight to
			// the invalid part.
			BodyTypes id = (BodyTypes)((uint)CASId);

			CASPart part = mInvalidCasPart;



			if (id != BodyTypes.None)

			{

				part = GetCurrentPart(id);

			}



			return part;

		}



		/// <summary>
		/// Every variable in the row gets its own clone, so merged variables never share one
		/// Complate instance.
		/// </summary>
		void ApplyMaterial(Complate complate, int row, bool doThumb, bool finalize)

		{

			List<string> patternVars = mMaterialsSkewerPatternWindow[row].Tag as List<string>;



			if (patternVars != null)

			{

				int count = patternVars.Count;

				for (int i = 0; i < count; ++i)

				{

					string patternVar = patternVars[i];



					Complate copyComplate = complate.Clone() as Complate;



					// The thumbnail is built only once per row, from the last variable's copy.
					if ( doThumb && i == count - 1 )

					{

						Window thumbnail = mMaterialsSkewerPatternWindow[row];



						if ( thumbnail != null )

						{

							uint resourceID = 0;



							TextureCompositor compositor = copyComplate.CreateTextureCompositor(null, null, 0);



							if (compositor != null)

							{

								byte[] data = compositor.ExportData(null, null, null);

								ObjectDesigner.SetNewPattern(patternVar, data);

								ObjectDesigner.UpdateTextures();



								string swatch = patternVar + "_swatch";



								resourceID = CompositorUtil.GetPatternThumbnail(copyComplate.Category, swatch, data);

							}



							ImageDrawable drawable = thumbnail.Drawable as ImageDrawable;

							drawable.Image = new UIImage(resourceID);

							if (mDebugTooltips)

							{

								mMaterialsSkewerPatternButton[row].TooltipText = copyComplate.Name;

							}



							thumbnail.Invalidate();

						}

					}



					if ( mCurrentPreset.Value[patternVar] != copyComplate )

					{

						mCurrentPreset.Value[patternVar] = copyComplate;

						// The commit happens only on the row's last variable, and only if that
						// write actually changed the preset entry.
						if ( i == count-1 ) mCurrentDesignObject.CommitPreset(mCurrentPreset, finalize) ;

					}

				}

			}

		}



		/// <summary>
		/// HsvSeedColor derives a full palette from the pattern's existing colors and the chosen
		/// color. Slot 0 is then forced to the exact chosen color.
		/// </summary>
		void ApplyMaterial(Sims3.SimIFace.Color c, int row, bool doThumb, bool finalize)

		{

			List<string> patternVars = mMaterialsSkewerPatternWindow[row].Tag as List<string>;



			if (patternVars != null)

			{

				int count = patternVars.Count;

				for (int i = 0; i < count; ++i)

				{

					string patternVar = patternVars[i];



					Complate complate = mCurrentPreset.Value[patternVar];



					Sims3.SimIFace.Color[] colors = CompositorUtil.GetPatternColors(complate);

					Vector3[] newColors = new Vector3[colors.Length];

					for (int j = 0; j < colors.Length; ++j)

					{

						newColors[j] = CompositorUtil.ColorToVector3(colors[j]);

					}



					Vector3 color = CompositorUtil.ColorToVector3(c);



					Vector3[] resultColors = CompositorUtil.ColorShifter.HsvSeedColor(newColors, color);



					resultColors[0] = color;



					Window thumbnail = doThumb ? mMaterialsSkewerPatternWindow[row] : null;

					for (int j = 0; j < colors.Length; ++j)

					{

						// Popup swatches update only when this row is the selected one. The
						// thumbnail and the commit happen only on the very last call. Example: 2
						// variables with 3 colors make 6 calls, and only the 6th commits.
						UpdatePatternColor(complate, patternVar, j, resultColors[j], (i == count - 1 && row == MaterialSkewerSelectedPattern) ? j : -1, (i == count - 1 && j == colors.Length - 1) ? thumbnail : null, finalize, i == count - 1 && j == colors.Length-1 );

					}

				}

			}

		}



		/// <summary>
		/// c is indexed by the pattern's color count, so it needs at least that many entries.
		/// </summary>
		void ApplyMaterial(Sims3.SimIFace.Color[] c, int row, bool doThumb, bool finalize)

		{

			List<string> patternVars = mMaterialsSkewerPatternWindow[row].Tag as List<string>;



			if (patternVars != null)

			{

				int count = patternVars.Count;

				for (int i = 0; i < count; ++i)

				{

					string patternVar = patternVars[i];

					Complate complate = mCurrentPreset.Value[patternVar];



					Sims3.SimIFace.Color[] colors = CompositorUtil.GetPatternColors(complate);

					Vector3[] newColors = new Vector3[colors.Length];

					for (int j = 0; j < colors.Length; ++j)

					{

						newColors[j] = CompositorUtil.ColorToVector3(c[j]);

					}



					Window thumbnail = doThumb ? mMaterialsSkewerPatternWindow[row] : null;

					for (int j = 0; j < colors.Length; ++j)

					{

						UpdatePatternColor(complate, patternVar, j, newColors[j], (i == count - 1) ? j : -1, (j == colors.Length - 1 && i == count - 1) ? thumbnail : null, finalize, j == colors.Length-1 && i == count-1);

					}

				}

			}

		}



		void ApplyColor()

		{

			int selectedColorIndex = SelectedColorIndex;



			int selectedRow = MaterialSkewerSelectedPattern;



			// The picker color is shown as hex and decimal. Example: (1, 0.5, 0) shows "ff7f00"
			// with 255, 127 and 0.
			mMaterialsColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(mColorPickerColor.x * 255), (int)(mColorPickerColor.y * 255), (int)(mColorPickerColor.z * 255));

			mMaterialsColorRed.Caption = ((int)(mColorPickerColor.x * 255)).ToString();

			mMaterialsColorGreen.Caption = ((int)(mColorPickerColor.y * 255)).ToString();

			mMaterialsColorBlue.Caption = ((int)(mColorPickerColor.z * 255)).ToString();



			// finalize is read here because both branches below reset mColorFinalized.
			bool finalize = mColorFinalized ;



			// In drag mode the whole saved palette is hue-shifted toward the picked color, and
			// every slot of every variable in the row is rewritten.
			if (mColorsDragButton.Selected)

			{

				Color hexSampler = new Color((int)(mColorPickerColor.x * 255), (int)(mColorPickerColor.y * 255), (int)(mColorPickerColor.z * 255), 255);



				List<string> patternVars = mMaterialsSkewerPatternWindow[selectedRow].Tag as List<string>;

				if (patternVars != null)

				{

					int count = patternVars.Count;

					for (int i = 0; i < count; ++i)

					{

						string patternVar = patternVars[i];

						Complate complate = mCurrentPreset.Value[patternVar];



						Color[] cplateColors = CompositorUtil.GetPatternColors(complate);



						Vector3[] newColors = CompositorUtil.ColorShifter.HsvShiftColor(mSavedColors, CompositorUtil.ColorToVector3(hexSampler), 0);



						Window thumbnail = mMaterialsSkewerPatternWindow[selectedRow];

						for (int j = 0; j < cplateColors.Length; ++j)

						{

							Color testColor = CompositorUtil.Vector3ToColor(newColors[j]);



							UpdatePatternColor(complate, patternVar, j, newColors[j], (i == count - 1) ? j : -1, (j == cplateColors.Length - 1 && i == count - 1) ? thumbnail : null, mColorFinalized, j == cplateColors.Length - 1 && i == count - 1);

						}

					}

					mColorFinalized = false ;

				}

			}

			else if (selectedColorIndex != -1)

			{

				List<string> patternVars = mMaterialsSkewerPatternWindow[selectedRow].Tag as List<string>;

				if (patternVars != null)

				{

					int count = patternVars.Count;

					for (int i = 0; i < count; ++i)

					{

						string patternVar = patternVars[i];

						UpdatePatternColor(mCurrentPreset.Value[patternVar], patternVar, selectedColorIndex, mColorPickerColor, i == count - 1 ? selectedColorIndex : -1, i == count-1 ? mMaterialsSkewerPatternWindow[selectedRow] : null, mColorFinalized, i == count-1 );

					}

					Complate complate = mCurrentPreset.Value[patternVars[0]];



					Color[] skewerColors = CompositorUtil.GetPatternColors(complate);



					// The saved palette is refreshed from the row's first variable, so a later
					// drag shift starts from the colors now shown.
					for (int m = 0; m < skewerColors.Length; ++m)

					{

						mSavedColors[m] = CompositorUtil.ColorToVector3(skewerColors[m]);

					}

					mColorFinalized = false ;

				}

			}



			// A finalized change selects the matching bin entry; an unfinalized one adds a custom
			// material instead.
			if (finalize) SelectCurrentMaterialInBin();

			else AddCustomMaterial();

		}



		void ClearClickEvent()

		{

			// The pickup script is disabled and the click state reset, so a stale click cannot
			// start a pickup later.
			Simulator.DisableScript(mPickupScript);



			mPickupScript = new ObjectGuid();

			mMouseClickPos = kInvalidMousePos;

			mClickedWin = null;

		}



		/// <summary>
		/// Builds one bin cell from a layout and fills its content-type icon and image children.
		/// The data object becomes the cell's tag, which the share and trash handlers read back
		/// through SelectedTag.
		/// </summary>
		void AddMaterialBinGridItem(ResourceKey layoutKey, object data, UIImage thumbnail, string tooltip, ResourceKeyContentCategory custom)

		{

			WindowBase itemWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);



			CustomContentIcon customContent = itemWindow.GetChildByID(0x22, false) as CustomContentIcon;

			customContent.ContentType = custom;



			Window imageWindow = itemWindow.GetChildByID(0x20, false) as Window;

			ImageDrawable drawable = imageWindow.Drawable as ImageDrawable;

			drawable.Image = thumbnail;

			imageWindow.Invalidate();



			if (mDebugTooltips)

			{

				itemWindow.TooltipText = tooltip;

			}



			// At least one item now exists, so the empty-bin text is hidden.
			mMaterialsNoContentText.Visible = false;



			mMaterialsWindowGrid.AddItem(new ItemGridCellItem(itemWindow, data ));

		}

	}
}
