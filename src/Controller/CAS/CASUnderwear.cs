/*
 * Dresses the sim being edited in an age- and gender-specific underwear uniform while this panel
 * is up, then puts the earlier outfit back when it closes. Init schedules SetupUnderwear as a
 * one-shot simulator task. That task waits for the CAS model to go idle, records the current
 * outfit category and index, appends the uniform as a new Formalwear outfit and switches to it.
 * StartOuttro or Dispose calls DiscardUnderwear, which switches back and removes the last
 * Formalwear outfit. OnOutfitChanged clears the busy flag when the model reports the switch; when
 * mbIn is false it also hides and unloads the panel.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Sims3.UI.Controller.CAS
{
    public class CASUnderwear : CASFacialBlendPanel
    {
        /// <summary>
        /// Suffix added after the age and gender letters; for a teen male the name becomes "t" +
        /// "m" + this, giving "tmtattoounderwear".
        /// </summary>
        private const string kBaseUniformName = "tattoounderwear";

        /// <summary>
        /// SetupUnderwear indexes this by sim age (0 child, 1 teen, 2 young adult, 3 adult, 4
        /// elder) and then by gender (5 male, 6 female). An age or gender that matches no case adds
        /// no letter.
        /// </summary>
        private static readonly string[] kUniformNamePrefix = new string[]
        {
            "c", "t", "y", "a", "e", "m", "f" 
        };

        /// <summary>
        /// Captured before the uniform goes on; tells DiscardUnderwear to refresh the werewolf
        /// outfit and reapply the transformed look around the restore.
        /// </summary>
        private bool mIsWerewolfOutfit;
        /// <summary>
        /// Outfit worn before the uniform was applied; DiscardUnderwear switches back to this
        /// category and index.
        /// </summary>
        private OutfitCategories mOriginalOutfitCategory;
        private int mOriginalOutfitIndex;
        /// <summary>
        /// True only between a successful uniform request and DiscardUnderwear, so the restore and
        /// removal run once, and only when something was added.
        /// </summary>
        private bool mbAppliedUnderwearUniform;
        /// <summary>
        /// Non-null while the setup task may still be waiting; Dispose destroys it only in that
        /// case.
        /// </summary>
        private OneShotFunctionTask mSetupTask;
        /// <summary>
        /// Set by ActivateUnderwear so that SetupUnderwear can show the panel if activation came
        /// before setup finished.
        /// </summary>
        private bool mActivated;
        /// <summary>
        /// True after setup and false once StartOuttro begins, so OnOutfitChanged knows whether the
        /// outfit change ends the panel.
        /// </summary>
        private bool mbIn = true;

        public CASUnderwear(uint winHandle)
            : base(winHandle)
        { }

        public override void Init()
        {
            // Setup runs as a separate simulator task because it loops on Simulator.Sleep until
            // the model is idle, which would otherwise hold up Init.
            mSetupTask = new OneShotFunctionTask(SetupUnderwear);
            Sims3.SimIFace.Simulator.AddObject(mSetupTask);

            base.Init();
        }

        public override void Dispose()
        {
            if (mSetupTask != null)
            {
                Sims3.SimIFace.Simulator.DestroyObject(mSetupTask.ObjectId);
                mSetupTask = null;
            }

            // If the uniform is still on, this restores the original outfit; otherwise it only
            // re-enables the werewolf button and unsubscribes.
            DiscardUnderwear();

            base.Dispose();
        }

        private void SetupUnderwear()
        {
            // Werewolf toggling stays off while the uniform is on; DiscardUnderwear turns it back
            // on.
            Sims3.UI.CAS.CASPuck.SetWerewolfButtonEnabled(false);
            ICASModel model = Responder.Instance.CASModel;

            // First, wait til the current apply/change process is completed.
            mIsWerewolfOutfit = model.CurrentlyEditingTransformedWerewolf();
            while (model.IsProcessing())
            {
                Simulator.Sleep(0);
            }
            // From here on Dispose no longer destroys the task.
            mSetupTask = null;

            // Now apply the new uniform outfit.
            mbAppliedUnderwearUniform = false;
            ISimDescription sim = model.CurrentSimDescription;
            // The new uniform is appended, so the current count is its index: with 2 Formalwear
            // outfits it lands at index 2.
            int outfitCount = sim.GetOutfitCount(OutfitCategories.Formalwear);
            mOriginalOutfitCategory = model.OutfitCategory;
            mOriginalOutfitIndex = model.OutfitIndex;

            // Only the child uniform key is built with SP6; every other age uses Undefined.
            ProductVersion uniformProductVersion = ProductVersion.Undefined;
            string uniformName = "";
            switch (sim.Age)
            {
                case CASAgeGenderFlags.Child:
                    uniformName += kUniformNamePrefix[0];
                    uniformProductVersion = ProductVersion.SP6;
                    break;
                case CASAgeGenderFlags.Teen:
                    uniformName += kUniformNamePrefix[1];
                    break;
                case CASAgeGenderFlags.YoungAdult:
                    uniformName += kUniformNamePrefix[2];
                    break;
                case CASAgeGenderFlags.Adult:
                    uniformName += kUniformNamePrefix[3];
                    break;
                case CASAgeGenderFlags.Elder:
                    uniformName += kUniformNamePrefix[4];
                    break;
            }
            switch (sim.Gender)
            {
                case CASAgeGenderFlags.Male:
                    uniformName += kUniformNamePrefix[5];
                    break;
                case CASAgeGenderFlags.Female:
                    uniformName += kUniformNamePrefix[6];
                    break;
            }
            uniformName += kBaseUniformName;

            ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(uniformName, uniformProductVersion);
            // If no key or valid outfit results, setup stops with mbAppliedUnderwearUniform false,
            // so the panel never becomes visible and StartOuttro just unloads it.
            if (outfitKey == ResourceKey.kInvalidResourceKey) return;

            Sims3.SimIFace.CAS.SimOutfit uniform = new Sims3.SimIFace.CAS.SimOutfit(outfitKey);
            if (uniform == null || !uniform.IsValid) return;

            // Removing the handler first keeps it from being attached twice.
            model.OnSimOutfitIndexChanged -= new SimOutfitIndexChanged(OnOutfitChanged);
            model.OnSimOutfitIndexChanged += new SimOutfitIndexChanged(OnOutfitChanged);

            CASPuck.gSingleton.UiBusy = true;
            CASPuck.ShowInputBlocker();
            // Undo stays blocked while the temporary outfit is on; DiscardUnderwear clears the
            // block.
            model.RequestSetUndoBlock();
            model.RequestStateOutfit(OutfitCategories.Formalwear, outfitCount, uniform);
            mbIn = true;
            mbAppliedUnderwearUniform = true;
            CASPuck.HideInputBlockerWhenReady();

            // The panel appears only after both activation and application; whichever happens last
            // shows it.
            if (mActivated)
            {
                Visible = true;
            }
        }

        protected void StartOuttro()
        {
            // With the uniform on, unloading waits for OnOutfitChanged to report the restore;
            // otherwise the panel closes at once.
            if (mbAppliedUnderwearUniform)
            {
                Responder.Instance.CASModel.OnSimOutfitIndexChanged -= new SimOutfitIndexChanged(OnOutfitChanged);
                Responder.Instance.CASModel.OnSimOutfitIndexChanged += new SimOutfitIndexChanged(OnOutfitChanged);
                CASPuck.gSingleton.UiBusy = true;
                mbIn = false;
                DiscardUnderwear();
            }
            else
            {
                Visible = false;
                UnloadThis();
            }
        }

        private void DiscardUnderwear()
        {
            ICASModel model = Responder.Instance.CASModel;
            ISimDescription sim = model.CurrentSimDescription;

            CASPuck.SetWerewolfButtonEnabled(true);
            if (!mbAppliedUnderwearUniform)
            {
                model.OnSimOutfitIndexChanged -= new SimOutfitIndexChanged(OnOutfitChanged);
                return;
            }

            CASPuck.ShowInputBlocker();
            model.RequestClearUndoBlock();
            // For a transformed werewolf, the outfit is updated before switching back and the
            // transformed look is reapplied after.
            if (mIsWerewolfOutfit)
            {
                model.UpdateWerewolfOutfit();
                model.RequestStateOutfit(mOriginalOutfitCategory, mOriginalOutfitIndex, null);
                model.RequestReapplyOfWerewolfTransformedOutfit();
            }
            else
            {
                model.RequestStateOutfit(mOriginalOutfitCategory, mOriginalOutfitIndex, null);
            }

            // Removes the last Formalwear outfit, the one setup appended: with a count of 3, index
            // 2 goes. A count of 1 is left as is.
            int count = sim.GetOutfitCount(OutfitCategories.Formalwear);
            if (count > 1)
            {
                model.RequestRemoveOutfit(OutfitCategories.Formalwear, count - 1, false);
            }
            mbAppliedUnderwearUniform = false;
            CASPuck.HideInputBlockerWhenReady();
        }

        private void OnOutfitChanged(int index)
        {
            // The handler detaches itself after the first index change, so each subscription
            // handles one change.
            Responder.Instance.CASModel.OnSimOutfitIndexChanged -= new SimOutfitIndexChanged(OnOutfitChanged);
            CASPuck.gSingleton.UiBusy = false;
            if (!mbIn)
            {
                Visible = false;
                UnloadThis();
            }
        }

        /// <summary>
        /// Hook for subclasses to tear the panel down; it does nothing here.
        /// </summary>
        protected virtual void UnloadThis()
        { }

        /// <summary>
        /// Shows the panel now if the uniform is already on; otherwise SetupUnderwear shows it once
        /// it finishes.
        /// </summary>
        protected void ActivateUnderwear()
        {
            mActivated = true;
            if (mbAppliedUnderwearUniform)
            {
                Visible = true;
            }
        }
    }
}
