/*
 * Adapts two kinds of design target, a CAS clothing part and a world object, to the compositor's
 * shared contract for committing material presets, undoing and redoing them, and filling the
 * preset grid. Each keeps an undo queue of preset strings, seeded in its constructor with the
 * target's current patterns, and mUndoRedoIndex marks the entry in force. The CAS variant pushes
 * presets to the CAS model at once. The object variant schedules simulator tasks and sets
 * Processing to block grid clicks until they finish. Both read and write the controller's
 * mCurrentPreset and mPresetGrid, and use ObjectDesigner to save, delete and share presets.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.CAS
{
	public partial class CASCompositorController
		: Window
	{
		private partial class CompositorObject
			: IDisposable
		{
			/// <summary>
			/// ItemUnknownWindow has no explicit value, so it takes 36, one past ItemCustom.
			/// </summary>
			private enum ControlIDs : uint
			{
				ItemThumbnailWindow = 32u,
				ItemCustom = 35u,
				ItemUnknownWindow
			}
		}

		/// <summary>
		/// Design object for a single CASPart. Commits go straight to the CAS model, so nothing is
		/// ever pending, and undoing back to the baseline entry goes through the model's own
		/// RequestUndo rather than a recommit.
		/// </summary>
		private class CASCompositorObject
			: CompositorObject
		{
			/// <summary>
			/// The part's current patterns become the baseline entry that Undo and UndoAll return
			/// to.
			/// </summary>
			public CASCompositorObject(CASPart inPart)
			{
				mCASPart = inPart;
				mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(Patterns));
				mUndoOnDelete = false;
			}

			public ResourceKey Key
			{
				get
				{
					return mCASPart.Key;
				}
			}

			public override KeyValuePair<string, Dictionary<string, Complate>> Patterns
			{
				get
				{
					return CompositorUtil.GetPatternsFromCASPart(mCASPart);
				}
			}

			public override void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize)
			{
				CommitPreset(preset, finalize, true);
			}

			/// <summary>
			/// A finalized commit drops any redo entries past mUndoRedoIndex and appends the
			/// preset. A non-finalized one only applies it and marks the object dirty, so
			/// RequestFinalize records it later. Example: with five entries and index 2, entries 3
			/// and 4 are removed, the index moves to 3 and the new preset becomes entry 3. Passing
			/// addTemp as false, as a grid pick does, keeps the grid from gaining a temporary item.
			/// </summary>
			private void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize, bool addTemp)
			{
				mUndoOnDelete = false;
				int count = mUndoRedoQueue.Count;
				mController.ClearFutureQueue();
				if (mUndoRedoIndex < count - 1)
				{
					mUndoRedoQueue.RemoveRange(mUndoRedoIndex + 1, count - (mUndoRedoIndex + 1));
					count = mUndoRedoQueue.Count;
				}
				if (finalize)
				{
					mDirty = false;
					// The index advances only when it sat on the last entry, and the int.MaxValue
					// check keeps the increment from overflowing.
					if (mUndoRedoIndex == count - 1 && mUndoRedoIndex != int.MaxValue)
					{
						mUndoRedoIndex++;
					}
					mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(preset));
				}
				else
				{
					mDirty = true;
				}
				// The preset reaches the part in both cases; only the undo bookkeeping above
				// differs.
				Responder.Instance.CASModel.RequestCommitPresetToPart(mCASPart, preset, false);
				// The temporary grid item stands for the unsaved design and is added only once.
				if (addTemp && !mController.mPresetGrid.HasTempItem)
				{
					AddTemporaryItem();
					mController.mPresetGrid.ShowSelectedItem(false);
				}
				mController.UpdateUndoRedo();
			}

			/// <summary>
			/// Turns a pending non-finalized edit into an undo entry, taking the preset from the
			/// controller's mCurrentPreset. It does nothing when no edit is pending.
			/// </summary>
			public override void RequestFinalize()
			{
				if (mDirty)
				{
					mDirty = false;
					mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset));
					if (mUndoRedoIndex != int.MaxValue)
					{
						mUndoRedoIndex++;
					}
				}
			}

			/// <summary>
			/// Stores the part's design preset, as the CAS model reports it, as a new designer
			/// preset. It keeps the new id in mSavedPresetId for sharing, reports the preset to the
			/// clothing category and rebuilds the grid so the new item shows.
			/// </summary>
			public override void SavePreset()
			{
				ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Saving", new object[0]));
				ObjectDesigner.SetCASPart(mCASPart.Key);
				string designPreset = Responder.Instance.CASModel.GetDesignPreset(mCASPart);
				uint presetIndex = ObjectDesigner.AddDesignPreset(designPreset);
				mSavedPresetId = ObjectDesigner.GetDesignPresetIdFromIndex(presetIndex);
				CASClothingCategory.PresetAddedForPart(mCASPart, presetIndex);
				Audio.StartSound("ui_style_save");
				PopulatePresetsGrid();
				ProgressDialog.Close();
			}

			/// <summary>
			/// Shares the controller's current preset under mSavedPresetId, using the first two
			/// strings from the share dialog. A null response shares nothing. On success the method
			/// returns without closing the progress dialog here; on failure it closes the dialog
			/// and shows an export-failed message.
			/// </summary>
			public override void ShareDialogTask()
			{
				CASCompositorController instance = Instance;
				if (instance == null)
				{
					return;
				}
				ObjectDesigner.SetCASPart(mCASPart.Key);
				string presetStringFromPresetEntry = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
				List<string> shareResponse = CASController.ShareDialogResponse("Clothing Design");
				if (shareResponse != null)
				{
					ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
					if (ObjectDesigner.ShareDesignPreset(shareResponse[0], presetStringFromPresetEntry, shareResponse[1], mSavedPresetId))
					{
						return;
					}
					ProgressDialog.Close();
					string message = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportFailedMsg", new object[0]);
					SimpleMessageDialog.Show("", message, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
				}
			}

			/// <summary>
			/// With showSelection, it picks the clothing category and camera for the part's body
			/// type and rebuilds the preset grid. The model's selection is set and its highlight
			/// cleared either way. Hair keeps the Accessories category but uses the face camera,
			/// and in CreateABot mode Shoes map to Tops with the torso accessory camera.
			/// </summary>
			public override void Select(bool showSelection)
			{
				if (showSelection)
				{
					CASSelectionGrid.SetSelectionIndex((uint)mCASPart.BodyType);
					CASClothingCategory.Category category = CASClothingCategory.Category.Accessories;
					switch (mCASPart.BodyType)
					{
					case BodyTypes.Hair:
						CASController.Singleton.SetFaceCam(true);
						break;
					case BodyTypes.UpperBody:
						category = CASClothingCategory.Category.Tops;
						CASController.Singleton.SetTopCam(true);
						break;
					case BodyTypes.LowerBody:
						category = CASClothingCategory.Category.Bottoms;
						CASController.Singleton.SetFeetCam(true);
						break;
					case BodyTypes.Shoes:
						if (Responder.Instance.CASModel.CASMode == CASMode.CreateABot)
						{
							category = CASClothingCategory.Category.Tops;
							CASController.Singleton.SetAccessoryCam(BodyTypes.Torso, true);
						}
						else
						{
							category = CASClothingCategory.Category.Shoes;
							CASController.Singleton.SetFeetCam(true);
						}
						break;
					case BodyTypes.FullBody:
						category = CASClothingCategory.Category.Outfits;
						CASController.Singleton.SetTopCam(true);
						break;
					case BodyTypes.Collar:
						category = CASClothingCategory.Category.CollarBridle;
						CASController.Singleton.SetAccessoryCam(mCASPart.BodyType, true);
						break;
					case BodyTypes.Saddle:
						category = CASClothingCategory.Category.Saddles;
						CASController.Singleton.SetSaddleCam(true);
						break;
					default:
						category = CASClothingCategory.Category.Accessories;
						CASController.Singleton.SetAccessoryCam(mCASPart.BodyType, true);
						break;
					}
					CASClothingCategory.CurrentTypeCategory = category;
					CASSelectionGrid.gSingleton.SetCategory(category, true);
					PopulatePresetsGrid();
				}
				// A HighlightIndex of 0 is also what HighlightMaterial uses to clear the
				// highlight.
				Responder.Instance.CASModel.SelectionIndex = (uint)mCASPart.BodyType;
				Responder.Instance.CASModel.HighlightIndex = 0u;
			}

			public override CompositorObject Clone()
			{
				return new CASCompositorObject(mCASPart);
			}

			public override bool MatchesCurrent()
			{
				return IsSame(mController.mCurrentDesignObject);
			}

			/// <summary>
			/// Two CAS objects are the same when their parts share a resource key, so a clone
			/// matches its source.
			/// </summary>
			public override bool IsSame(CompositorObject testObject)
			{
				CASCompositorObject casCompositorObject = testObject as CASCompositorObject;
				return casCompositorObject != null && casCompositorObject.Key == Key;
			}

			/// <summary>
			/// For a non-negative material index, it highlights the region of the first
			/// kMaterialVariableNames entry that the redirector maps to that material, converted to
			/// pick data for this body type. If no name matches, the highlight stays as it was; a
			/// negative index clears it to 0.
			/// </summary>
			public override void HighlightMaterial(int index)
			{
				if (index >= 0)
				{
					List<string> variableNames = mController.mMaterialsRedirector[index];
					for (int i = 0; i < mController.kMaterialVariableNames.Length; i++)
					{
						if (variableNames.Contains(mController.kMaterialVariableNames[i]))
						{
							Responder.Instance.CASModel.HighlightIndex = Responder.Instance.CASModel.GetPickDataFromBodyTypeAndRegion((int)mCASPart.BodyType, i);
							break;
						}
					}
				}
				else
				{
					Responder.Instance.CASModel.HighlightIndex = 0u;
				}
			}

			/// <summary>
			/// For each of the first four redirector entries, it builds a mask with bit j set when
			/// kMaterialVariableNames[j] maps to that entry, then links those materials. Example:
			/// names 0 and 2 present give 1 | 4 = 5. Entries that map no name give 0 and are
			/// skipped.
			/// </summary>
			public override void LinkParts()
			{
				for (int i = 0; i < 4; i++)
				{
					int linkMask = 0;
					List<string> variableNames = mController.mMaterialsRedirector[i];
					for (int j = 0; j < mController.kMaterialVariableNames.Length; j++)
					{
						if (variableNames.Contains(mController.kMaterialVariableNames[j]))
						{
							linkMask |= 1 << j;
						}
					}
					if (linkMask != 0)
					{
						Responder.Instance.CASModel.LinkMaterials(mCASPart.BodyType, linkMask);
					}
				}
			}

			/// <summary>
			/// CAS commits apply synchronously, so there is never a pending task to wait on.
			/// </summary>
			public override bool Processing
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Any pending edit is finalized first, so the step back starts from it. Reaching index
			/// 0 asks the model to undo to the original part instead of committing the baseline
			/// preset. It returns false when nothing can be undone, or when the stored string does
			/// not parse into a preset, in which case the index has already been decremented.
			/// </summary>
			public override bool Undo()
			{
				mUndoOnDelete = false;
				RequestFinalize();
				if (!Undoable)
				{
					return false;
				}
				mUndoRedoIndex--;
				object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
				if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					mController.mCurrentPreset = preset;
					if (mUndoRedoIndex == 0)
					{
						Responder.Instance.CASModel.RequestUndo();
						mController.UpdateUndoRedo();
					}
					else
					{
						Responder.Instance.CASModel.RequestCommitPresetToPart(mCASPart, preset, false);
						mController.UpdateUndoRedo();
					}
					PopulatePresetsGrid();
					return true;
				}
				return false;
			}

			/// <summary>
			/// Moves forward one entry and commits it without finalizing, so the queue does not
			/// grow.
			/// </summary>
			public override bool Redo()
			{
				mUndoOnDelete = false;
				if (!Redoable)
				{
					return false;
				}
				mUndoRedoIndex++;
				object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
				if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					mController.mCurrentPreset = preset;
					Responder.Instance.CASModel.RequestCommitPresetToPart(mCASPart, preset, false);
					mController.UpdateUndoRedo();
					PopulatePresetsGrid();
					return true;
				}
				return false;
			}

			/// <summary>
			/// Finalizes the model's commit, undoes back to the original part and resets the index
			/// to the baseline; the queue entries are kept.
			/// </summary>
			public override void UndoAll()
			{
				if (Undoable)
				{
					Responder.Instance.CASModel.RequestFinalizeCommitPresetToPart();
					Responder.Instance.CASModel.RequestUndo();
					mController.UpdateUndoRedo();
					mUndoRedoIndex = 0;
				}
			}

			/// <summary>
			/// A stored preset picked from the grid is recorded as a finalized commit with no
			/// temporary item, and material thumbnails are refreshed in a separate task. Any tagged
			/// click then sets mUndoOnDelete, so trashing that preset straight away also undoes its
			/// application.
			/// </summary>
			public override void GridItemSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
			{
				base.GridItemSelected(sender, itemClicked);
				if (itemClicked.mTag != null)
				{
					CASPartPreset casPartPreset = itemClicked.mTag as CASPartPreset;
					if (casPartPreset != null)
					{
						mSavedPresetId = casPartPreset.mPresetId;
						object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(casPartPreset.mPresetString);
						if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
						{
							mController.mCurrentPreset = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
							CommitPreset(mController.mCurrentPreset, true, false);
							Simulator.AddObject(new OneShotFunctionTask(mController.UpdateMaterialSkewerThumbnailsTask));
						}
					}
					mUndoOnDelete = true;
				}
			}

			/// <summary>
			/// Lists the part's default preset first, then its stored presets. An item counts as
			/// matched when its preset string equals the controller's current one under
			/// DesignPresetCompare; an empty current string never matches. While the filter button
			/// is selected, only items the custom filter accepts are listed. When nothing matches,
			/// a temporary item represents the current design, and if nothing ends up selected,
			/// save, trash and share are disabled.
			/// </summary>
			public override void PopulatePresetsGrid()
			{
				ItemGrid presetGrid = mController.mPresetGrid;
				presetGrid.Clear();
				presetGrid.SelectedItem = -1;
				bool anyMatch = false;
				ResourceKey uilayout = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
				ObjectDesigner.SetCASPart(mCASPart.Key);
				// The default preset XML is read from a resource that shares the part's instance
				// and group ids.
				ResourceKey key = new ResourceKey(mCASPart.Key.InstanceId, 53690476u, mCASPart.Key.GroupId);
				string xml = Simulator.LoadXMLString(key);
				CASPartPreset casPartPreset = new CASPartPreset(mCASPart, xml);
				string presetStringFromPresetEntry = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
				// The default preset is listed only when the designer's DefaultPresetId is
				// uint.MaxValue. Its match flag is anyMatch, which here is true only if the
				// default itself matched.
				if (casPartPreset.Valid && ObjectDesigner.DefaultPresetId == uint.MaxValue)
				{
					string presetStringFromPresetEntry2 = SimBuilder.GetPresetStringFromPresetEntry(SimBuilder.GetPresetEntryFromPresetString(xml));
					if (presetStringFromPresetEntry != string.Empty && CASUtils.DesignPresetCompare(presetStringFromPresetEntry, presetStringFromPresetEntry2))
					{
						anyMatch = true;
					}
					ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(casPartPreset.mPart.Key, casPartPreset.mPresetId);
					if (!mController.mPresetFilterButton.Selected || UIUtils.IsCustomFiltered(customContentType))
					{
						// A preset id of uint.MaxValue becomes -1 in the thumbnail key; other ids
						// are cast to int.
						ThumbnailKey key2 = new ThumbnailKey(casPartPreset.mPart.Key, (casPartPreset.mPresetId != uint.MaxValue) ? ((int)casPartPreset.mPresetId) : (-1), (uint)casPartPreset.mPart.BodyType, (uint)casPartPreset.mPart.AgeGenderSpecies, ThumbnailSize.Large);
						UIImage casThumbnailImage = UIManager.GetCASThumbnailImage(key2);
						AddPresetsGridItem(presetGrid, uilayout, casPartPreset, casThumbnailImage, customContentType, anyMatch, true);
					}
				}
				uint presetCount = CASUtils.PartDataNumPresets(mCASPart.Key);
				for (int i = 0; i < (int)presetCount; i++)
				{
					bool isMatch = false;
					casPartPreset = new CASPartPreset(mCASPart, CASUtils.PartDataGetPresetId(mCASPart.Key, (uint)i), CASUtils.PartDataGetPreset(mCASPart.Key, (uint)i));
					if (casPartPreset.Valid)
					{
						KeyValuePair<string, Dictionary<string, Complate>> presetEntryFromPresetString = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(casPartPreset.mPresetString);
						// Presets that parse to no materials are left out of the grid.
						if (presetEntryFromPresetString.Value != null && presetEntryFromPresetString.Value.Count > 0)
						{
							string presetStringFromPresetEntry3 = SimBuilder.GetPresetStringFromPresetEntry(presetEntryFromPresetString);
							isMatch = (presetStringFromPresetEntry != string.Empty && CASUtils.DesignPresetCompare(presetStringFromPresetEntry, presetStringFromPresetEntry3));
							if (isMatch)
							{
								anyMatch = true;
								// When several stored presets match, the id of the last one is
								// kept.
								mSavedPresetId = casPartPreset.mPresetId;
							}
							ResourceKeyContentCategory customContentType2 = UIUtils.GetCustomContentType(casPartPreset.mPart.Key, casPartPreset.mPresetId);
							if (!mController.mPresetFilterButton.Selected || UIUtils.IsCustomFiltered(customContentType2))
							{
								ThumbnailKey key3 = new ThumbnailKey(casPartPreset.mPart.Key, (casPartPreset.mPresetId != uint.MaxValue) ? ((int)casPartPreset.mPresetId) : (-1), (uint)casPartPreset.mPart.BodyType, (uint)casPartPreset.mPart.AgeGenderSpecies, ThumbnailSize.Large);
								UIImage casThumbnailImage2 = UIManager.GetCASThumbnailImage(key3);
								AddPresetsGridItem(presetGrid, uilayout, casPartPreset, casThumbnailImage2, customContentType2, isMatch, false);
							}
						}
					}
				}
				// Both branches select the matching or temporary item; they differ only in adding
				// the temporary item first.
				if (!anyMatch)
				{
					AddTemporaryItem();
					presetGrid.ShowSelectedItem(true);
					if (presetGrid.SelectedItem != -1)
					{
						return;
					}
				}
				else
				{
					presetGrid.ShowSelectedItem(true);
					if (presetGrid.SelectedItem != -1)
					{
						return;
					}
				}
				mController.mPresetSaveButton.Enabled = false;
				mController.mPresetTrashButton.Enabled = false;
				mController.mPresetShareButton.Enabled = false;
			}

			/// <summary>
			/// Deletes the grid's selected stored preset from the designer. If the last grid click
			/// applied that preset and nothing has been committed, undone or redone since, the
			/// application is undone too and Undo rebuilds the grid; otherwise the grid is rebuilt
			/// here. The delete sound plays even when no valid preset is selected.
			/// </summary>
			public override void TrashPreset()
			{
				CASPartPreset casPartPreset = mController.mPresetGrid.SelectedTag as CASPartPreset;
				Audio.StartSound("ui_style_delete");
				if (casPartPreset != null && casPartPreset.Valid)
				{
					ObjectDesigner.SetCASPart(casPartPreset.mPart.Key);
					ObjectDesigner.RemoveDesignPresetById(casPartPreset.mPresetId);
					if (mUndoOnDelete)
					{
						Undo();
						Simulator.AddObject(new OneShotFunctionTask(mController.UpdateMaterialSkewerThumbnailsTask));
						return;
					}
					PopulatePresetsGrid();
				}
			}

			/// <summary>
			/// Set by a non-finalized commit and cleared once that edit is recorded.
			/// </summary>
			private bool mDirty;

			/// <summary>
			/// True only right after a tagged grid click; commits, Undo and Redo clear it.
			/// </summary>
			private bool mUndoOnDelete;

			private CASPart mCASPart = default(CASPart);
		}

		private partial class ObjectCompositorObject
			: CompositorObject
		{
			/// <summary>
			/// Design object for a world object. It keeps the buy model for thumbnail keys and
			/// seeds the undo queue with the object's current patterns as the baseline entry.
			/// </summary>
			public ObjectCompositorObject(ObjectGuid inObject)
			{
				mBuyModel = Responder.Instance.BuyModel;
				mObject = inObject;
				mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(Patterns));
			}

			public override KeyValuePair<string, Dictionary<string, Complate>> Patterns
			{
				get
				{
					return CompositorUtil.GetPatternsFromObject(mObject);
				}
			}

			public override void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize)
			{
				CommitPreset(preset, finalize, true);
			}

			/// <summary>
			/// Uses the same undo bookkeeping as the CAS variant, but a simulator task applies the
			/// preset: FinalizePresetTask for finalized commits, ApplyPresetTask for previews.
			/// Processing is set before scheduling, so grid clicks are ignored until the task
			/// clears it. mDirtyDesigner makes EndDesign take its saving path.
			/// </summary>
			private void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize, bool addTemp)
			{
				Processing = true;
				mDirtyDesigner = true;
				int count = mUndoRedoQueue.Count;
				mController.ClearFutureQueue();
				mUndoOnDelete = false;
				if (mUndoRedoIndex < count - 1)
				{
					mUndoRedoQueue.RemoveRange(mUndoRedoIndex + 1, count - (mUndoRedoIndex + 1));
					count = mUndoRedoQueue.Count;
				}
				if (finalize)
				{
					mDirty = false;
					if (mUndoRedoIndex == count - 1 && mUndoRedoIndex != int.MaxValue)
					{
						mUndoRedoIndex++;
					}
					mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(preset));

					Simulator.AddObject(new OneShotFunctionWithParams(FinalizePresetTask, preset));
				}
				else
				{
					mDirty = true;
					Simulator.AddObject(new OneShotFunctionWithParams(ApplyPresetTask, preset));
				}
				if (addTemp && !mController.mPresetGrid.HasTempItem)
				{
					AddTemporaryItem();
					mController.mPresetGrid.ShowSelectedItem(false);
				}
			}

			/// <summary>
			/// Applies the preset, builds the design swap from its materials and applies it to the
			/// object. Sound materials are updated per slot in dictionary enumeration order,
			/// starting at slot 0. The swap is created on first use and reused after that.
			/// Afterwards it runs any undo deferred by Undo and refreshes the undo and redo state.
			/// It does nothing once the controller has closed.
			/// </summary>
			private void FinalizePresetTask(object argument)
			{
				if (CASCompositorController.Instance == null)
				{
					return;
				}
				if (argument is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)argument;
					CompositorUtil.ApplyPreset(preset);

					// Copies the materials into the sorted list form that SetupDesignSwap takes.
					SortedList<string, Complate> sl = new SortedList<string, Complate>();
					foreach (KeyValuePair<string, Complate> entry in preset.Value)
						sl.Add(entry.Key, entry.Value);

					if (mDesignModeSwap == null)
					{
						mDesignModeSwap = new DesignModeSwap();
					}
					// Old compositors are cleared only when SetSourceObject returns true.
					if (mDesignModeSwap.SetSourceObject(mObject))
					{
						mDesignModeSwap.ClearOldCompositors();
					}
					Complate complate;
					// The swap is set up only when the preset's key names one of its own
					// materials. Otherwise the method returns early, after clearing Processing
					// and running any pending undo.
					if (!sl.TryGetValue(preset.Key, out complate))
					{
						Processing = false;
						if (mUndoOnFinalize)
						{
							mUndoOnFinalize = false;
							UndoCallback();
						}
						mController.UpdateUndoRedo();
						return;
					}
					// Collects the key material's bool variables whose names, ignoring case, start
					// with "stencil " and end with " enabled", keyed by their original names.
					// bool.Parse accepts only true or false, in any case, and throws on anything
					// else.
					SortedList<string, bool> sortedList = new SortedList<string, bool>();
					foreach (Complate.Variable variable in complate.Variables)
					{
						if (variable.Type == Sims3.Metadata.Complate.Variable.Types.Bool)
						{
							string variableName = variable.Name.ToLower();
							if (variableName.StartsWith("stencil ") && variableName.EndsWith(" enabled"))
							{
								sortedList.Add(variable.Name, bool.Parse(variable.Value));
							}
						}
					}
					string presetStringFromPresetEntry = SimBuilder.GetPresetStringFromPresetEntry(preset);
					Complate.SetupDesignSwap(mDesignModeSwap, sl, presetStringFromPresetEntry, true, sortedList);
					uint materialSlot = 0u;
					foreach (KeyValuePair<string, Complate> keyValuePair in preset.Value)
					{
						World.OnObjectSoundMaterialUpdated(mObject, materialSlot, keyValuePair.Value.SoundMaterial);
						materialSlot += 1u;
					}
					mDesignModeSwap.ApplyToObject();
					Processing = false;
				}
				if (mUndoOnFinalize)
				{
					mUndoOnFinalize = false;
					UndoCallback();
				}
				mController.UpdateUndoRedo();
			}

			/// <summary>
			/// Preview path: it applies the preset and releases Processing, with no swap or undo
			/// work.
			/// </summary>
			private void ApplyPresetTask(object argument)
			{
				if (CASCompositorController.Instance == null)
				{
					return;
				}
				if (argument is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)argument;
					CompositorUtil.ApplyPreset(preset);
					Processing = false;
				}
			}

			/// <summary>
			/// A pending preview is committed as finalized, and mUndoOnFinalize stays set, so the
			/// finalize task runs the deferred undo after applying. With no pending preview, a
			/// deferred undo is scheduled directly when one is possible.
			/// </summary>
			public override void RequestFinalize()
			{
				if (mDirty)
				{
					CommitPreset(mController.mCurrentPreset, true);
					return;
				}
				if (mUndoOnFinalize)
				{
					mUndoOnFinalize = false;
					if (Undoable)
					{
						Processing = true;
						Simulator.AddObject(new OneShotFunctionTask(UndoCallback));
					}
				}
			}

			/// <summary>
			/// Finalizes first, so the saved string reflects the latest edit. An empty preset
			/// string saves nothing and leaves the grid as it is.
			/// </summary>
			public override void SavePreset()
			{
				ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Saving", new object[0]));
				RequestFinalize();
				string presetString = CompositorUtil.GetPresetString(mController.mCurrentPreset);
				Audio.StartSound("ui_style_save");
				if (presetString != string.Empty)
				{
					uint presetIndex = ObjectDesigner.AddDesignPreset(presetString);
					uint designPresetIdFromIndex = ObjectDesigner.GetDesignPresetIdFromIndex(presetIndex);
					// Ids of uint.MaxValue and 0 skip the thumbnail step but are still stored in
					// mSavedPresetId.
					if (designPresetIdFromIndex != uint.MaxValue && designPresetIdFromIndex != 0u)
					{
						ThumbnailKey objectProductThumbnailKey = mBuyModel.GetObjectProductThumbnailKey(mObject, ThumbnailSize.Large);
						if (objectProductThumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
						{
							// Keeps the top byte of the thumbnail group id and puts the preset
							// id's low 24 bits below it. For example, group 0x12000000 with id
							// 0x00ABCDEF gives 0x12ABCDEF, and that thumbnail is invalidated.
							objectProductThumbnailKey.mDescKey.GroupId = (objectProductThumbnailKey.mDescKey.GroupId & 4278190080u | (designPresetIdFromIndex & 16777215u));
							ThumbnailManager.InvalidateThumbnail(objectProductThumbnailKey);
						}
					}
					mSavedPresetId = designPresetIdFromIndex;
					PopulatePresetsGrid();
				}
				ProgressDialog.Close();
			}

			/// <summary>
			/// Works like the CAS variant, but without selecting a CAS part in the designer first.
			/// </summary>
			public override void ShareDialogTask()
			{
				CASCompositorController instance = Instance;
				if (instance == null)
				{
					return;
				}
				string presetStringFromPresetEntry = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
				List<string> shareResponse = CASController.ShareDialogResponse("Clothing Design");
				if (shareResponse != null)
				{
					ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
					if (ObjectDesigner.ShareDesignPreset(shareResponse[0], presetStringFromPresetEntry, shareResponse[1], mSavedPresetId))
					{
						return;
					}
					ProgressDialog.Close();
					string message = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportFailedMsg", new object[0]);
					SimpleMessageDialog.Show("", message, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
				}
			}

			/// <summary>
			/// Ends the previous design before pointing the designer at this object, and stops
			/// there if the controller has closed.
			/// </summary>
			public override void Select(bool showSelection)
			{
				EndDesignPrevious();
				if (CASCompositorController.Instance == null)
				{
					return;
				}
				ObjectDesigner.SetObject(mObject);
				if (showSelection)
				{
					PopulatePresetsGrid();
				}
			}

			/// <summary>
			/// After any commit, it ends designing with the save flag and the current preset
			/// string, destroys the designer's current object and clears it. Without commits, it
			/// ends designing without saving and destroys the current object only if it is valid.
			/// The first path clears mDirtyDesigner even when the preset string is null.
			/// </summary>
			public override void EndDesign(bool save)
			{
				if (mDirtyDesigner)
				{
					string presetStringFromPresetEntry = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
					if (presetStringFromPresetEntry != null)
					{
						ObjectGuid currentObject = ObjectDesigner.CurrentObject;
						ObjectDesigner.EndDesigning(save, presetStringFromPresetEntry);
						Simulator.DestroyObject(currentObject);
						ObjectDesigner.SetObject(ObjectGuid.InvalidObjectGuid);
					}
					mDirtyDesigner = false;
					return;
				}
				ObjectGuid currentObject2 = ObjectDesigner.CurrentObject;
				ObjectDesigner.EndDesigning(false);
				if (currentObject2.IsValid)
				{
					Simulator.DestroyObject(currentObject2);
				}
				ObjectDesigner.SetObject(ObjectGuid.InvalidObjectGuid);
			}

			public override CompositorObject Clone()
			{
				return new ObjectCompositorObject(mObject);
			}

			public override bool MatchesCurrent()
			{
				return IsSame(mController.mCurrentDesignObject);
			}

			public override bool IsSame(CompositorObject testObject)
			{
				ObjectCompositorObject objectCompositorObject = testObject as ObjectCompositorObject;
				// Two object entries are the same when their ObjectGuid values are equal.
				return objectCompositorObject != null && objectCompositorObject.mObject.Value == mObject.Value;
			}

			/// <summary>
			/// Setting Processing also makes the preset grid and its inner grid ignore the mouse,
			/// so no preset can be picked while a task is pending.
			/// </summary>
			public override bool Processing
			{
				get
				{
					return mProcessing;
				}
				set
				{
					mProcessing = value;
					mController.mPresetGrid.IgnoreMouse = value;
					mController.mPresetGrid.InternalGrid.IgnoreMouse = value;
				}
			}

			/// <summary>
			/// mUndoOnFinalize is set before RequestFinalize, so a pending preview is recorded
			/// first and the undo runs after its finalize task. This method only steps the index
			/// and the controller's mCurrentPreset back. UndoCallback applies the entry later and
			/// reads mUndoRedoIndex when it runs, so a true result means the undo is queued, not
			/// yet applied to the object.
			/// </summary>
			public override bool Undo()
			{
				mUndoOnFinalize = true;
				RequestFinalize();
				if (!Undoable)
				{
					mUndoOnFinalize = false;
					return false;
				}
				mUndoRedoIndex--;
				object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
				if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> keyValuePair = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					mController.mCurrentPreset = keyValuePair;
					mUndoOnDelete = false;
					return true;
				}
				mUndoOnFinalize = false;
				return false;
			}

			/// <summary>
			/// Reapplies the entry at mUndoRedoIndex. Above the baseline, it runs
			/// FinalizePresetTask inline in a yielding context and as a task otherwise. At index 0
			/// it calls UserToolGeneric, releases Processing and disposes the swap. If that
			/// baseline has no materials, it also ends design without saving and reattaches the
			/// designer to this object. The grid and the undo state are refreshed afterwards.
			/// </summary>
			private void UndoCallback()
			{
				if (CASCompositorController.Instance == null)
				{
					return;
				}
				object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
				if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					if (mUndoRedoIndex != 0)
					{
						Processing = true;
						if (Simulator.CheckYieldingContext(false))
						{
							FinalizePresetTask(preset);
						}
						else
						{
							Simulator.AddObject(new OneShotFunctionWithParams(FinalizePresetTask, preset));
						}
					}
					else
					{
						UserToolUtils.UserToolGeneric(100u, new ResourceKey(0uL, 0u, 0u));
						Processing = false;
						mDesignModeSwap.Dispose();
						mDesignModeSwap = null;
						if (preset.Value == null)
						{
							EndDesign(false);
							EndDesignPrevious();
							ObjectDesigner.SetObject(mObject);
						}
					}
					mController.UpdateUndoRedo();
					PopulatePresetsGrid();
				}
			}

			private IBuyModel mBuyModel;

			private bool mDirty;

			/// <summary>
			/// Set by every commit and cleared by EndDesign; it decides between EndDesign's saving
			/// and non-saving paths.
			/// </summary>
			private bool mDirtyDesigner;

			private bool mProcessing;

			private bool mUndoOnDelete;

			/// <summary>
			/// Created by the first finalize, then disposed and cleared when undo reaches the
			/// baseline.
			/// </summary>
			private DesignModeSwap mDesignModeSwap;

			/// <summary>
			/// Set by Undo so the reapply waits for a pending finalize or the scheduled callback;
			/// each use clears it.
			/// </summary>
			private bool mUndoOnFinalize;

			private ObjectGuid mObject = default(ObjectGuid);
		}
	}
}
