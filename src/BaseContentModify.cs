/*
 * Runs a content modification as a simulator task that does one unit of work per Simulate call and
 * reports progress, cancellation and completion to a ContentInstallationController. A subclass
 * sets NumIterations and implements ModifyContent. Init must succeed first, because it fetches and
 * initialises the content manager model that subclasses reach through ContentManagerModel.
 * GetResName turns a numeric result code into a localized status caption, and Dispose shuts the
 * model down.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public abstract class BaseContentModify : Task
    {
        /// <summary>
        /// Receives progress, log text and the finished flag. The constructor sets it, and Init
        /// refuses to start when it is null.
        /// </summary>
        private ContentInstallationController mWindow;
        /// <summary>
        /// Set by a successful Init and cleared by Dispose, so it is null outside that span.
        /// </summary>
        private IContentManagerModel mContentManagerModel;

        /// <summary>
        /// Total work units, written by subclasses through NumIterations. While it stays 0, the
        /// first Simulate call goes straight to the completion branch.
        /// </summary>
        private int mNumIterations = 0;
        /// <summary>
        /// Index of the next unit to process. Only Simulate advances it, from 0 up to
        /// mNumIterations.
        /// </summary>
        private int mCurIterationId = 0;

        /// <summary>
        /// Failure codes sit in 0x00–0x0F and kSuccess starts a second group at 0x1000. GetResName
        /// switches on the individual values, not on these ranges.
        /// </summary>
        protected enum ModifyResult : uint
        {
            kFailed = 0x00,
            kCriticalSystemFailed = 0x01,
            kCacheEntryCorrupted = 0x02,
            kCASSimImportFailed = 0x03,
            kReadOnlyMode = 0x04,
            kFileNotExist = 0x05,
            kCanNotOpenFile = 0x06,
            kCanNotOpenPackage = 0x07,
			kPackageCorrupted = 0x08,
            kPackageNotFound = 0x09,
            kMissingManifest = 0x0A,
            kHasDependents = 0x0B,
            kRequiresMissingEP = 0x0C,
            kRequiresGameUpdate = 0x0D,
            kRequiresMissingPaidObject = 0x0E,
            kWorldAlreadyInstalled = 0x0F,

            kSuccess = 0x1000,
            kNeedsRestart = 0x1001,
            kPackageAlreadyInstalled = 0x1002,
            kMissingDependency = 0x1003,
            kMissingPaidContent = 0x1004,
            kMissingEPDependency = 0x1005
        };

        protected ContentInstallationController WindowController
        {
            get { return mWindow; }
        }

        protected IContentManagerModel ContentManagerModel
        {
            get { return mContentManagerModel; }
        }

        protected int NumIterations
        {
            set { mNumIterations = value; }
        }

        public BaseContentModify(ContentInstallationController window)
        {
            mWindow = window;
        }

        /// <summary>
        /// Simulate calls this with ids 0, 1, … mNumIterations - 1, once each, in order, one per
        /// call, and only while the window is not canceled.
        /// </summary>
        abstract protected void ModifyContent(int curIterationId);

        /// <summary>
        /// Returns false without starting the model when the window is missing. When no content
        /// manager model is available, it also returns false and the window shows a localized
        /// "can't create" message.
        /// </summary>
        public virtual bool Init()
        {
            // If the window is null, something awful has happened and
            // there's no point to start the install task
            if (mWindow == null)
            {
                return false;
            }

            mContentManagerModel = Responder.Instance.ContentManagerModel;

            if (mContentManagerModel == null)
            {
                mWindow.LogOutput = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Install:CantCreate");
                return false;
            }
            mContentManagerModel.Init();

            return true;
        }

        /// <summary>
        /// Casts the raw code to ModifyResult and returns its localized caption; codes outside the
        /// enum get the UnknownError caption. Several codes share a caption: kCacheEntryCorrupted
        /// shows the critical-failure text and kMissingManifest the corrupted-package text.
        /// </summary>
        protected string GetResName(uint resCode)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            ModifyResult result = (ModifyResult)resCode;
            switch (result)
            {
                case ModifyResult.kFailed:
                    return localizationModel.LocalizeString("Ui/Caption/Install:Failed");

                case ModifyResult.kCriticalSystemFailed:
                case ModifyResult.kCacheEntryCorrupted:
                    return localizationModel.LocalizeString("Ui/Caption/Install:CriticalSystemFailed");
                    
                case ModifyResult.kCASSimImportFailed:
                    return localizationModel.LocalizeString("Ui/Caption/Install:CASSimImportFailed");

                case ModifyResult.kReadOnlyMode:
                    return localizationModel.LocalizeString("Ui/Caption/Install:ReadOnlyMode");

                case ModifyResult.kFileNotExist:
                    return localizationModel.LocalizeString("Ui/Caption/Install:FileNotExist");

                case ModifyResult.kCanNotOpenFile:
                    return localizationModel.LocalizeString("Ui/Caption/Install:CanNotOpenFile");

                case ModifyResult.kCanNotOpenPackage:
                    return localizationModel.LocalizeString("Ui/Caption/Install:CanNotOpenPackage");

                case ModifyResult.kPackageCorrupted:
                case ModifyResult.kMissingManifest:
                    return localizationModel.LocalizeString("Ui/Caption/Install:PackageCorrupted");

                case ModifyResult.kPackageNotFound:
                    return localizationModel.LocalizeString("Ui/Caption/Install:PackageNotFound");

                case ModifyResult.kHasDependents:
                    return localizationModel.LocalizeString("Ui/Caption/Install:HasDependents");

                case ModifyResult.kSuccess:
                    // The same success code reads as an uninstall success when the game was
                    // started with the ccuninstall switch.
                    if (CommandLine.FindSwitch("ccuninstall") != null)
                    {
                        return localizationModel.LocalizeString("Ui/Caption/Install:UninstallSuccess");
                    }
                    else
                    {
                        return localizationModel.LocalizeString("Ui/Caption/Install:Success");
                    }

                case ModifyResult.kNeedsRestart:
                    return localizationModel.LocalizeString("Ui/Caption/Install:NeedsRestart");

                case ModifyResult.kWorldAlreadyInstalled:
                case ModifyResult.kPackageAlreadyInstalled:
                    return localizationModel.LocalizeString("Ui/Caption/Install:PackageAlreadyInstalled");

                case ModifyResult.kMissingDependency:
                    return localizationModel.LocalizeString("Ui/Caption/Install:MissingDependancy");

                case ModifyResult.kMissingPaidContent:
                    return localizationModel.LocalizeString("Ui/Caption/Install:MissingPaidContent");

                case ModifyResult.kRequiresMissingEP:
                    return localizationModel.LocalizeString("Ui/Caption/Install:RequiresMissingEP");

                case ModifyResult.kRequiresGameUpdate:
                    return localizationModel.LocalizeString("Ui/Caption/Install:RequiresGameUpdate");

                case ModifyResult.kRequiresMissingPaidObject:
                    return localizationModel.LocalizeString("Ui/Caption/Install:RequiresMissingPaidObject");

                case ModifyResult.kMissingEPDependency:
                    return localizationModel.LocalizeString("Ui/Caption/Install:MissingEPDependency");

                default:
                    return localizationModel.LocalizeString("Ui/Caption/Install:UnknownError");
            }
        }

        public override void Simulate()
        {
            // More content to install
            if (mCurIterationId < mNumIterations)
            {
                // Cancellation is checked before each unit. The task then destroys itself without
                // showing the Done message.
                if (mWindow.IsCanceled)
                {
                    mWindow.LogOutput = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Install:Canceled");
                    mWindow.Finished = true;
                    Simulator.DestroyObject(ObjectId);
                    return;
                }

                ModifyContent(mCurIterationId);
                mCurIterationId++;
                // The integer percentage is taken after the increment, so with 3 iterations the
                // calls report 33, 66 and 100. Division is safe because this branch requires
                // mNumIterations to exceed mCurIterationId, which is at least 0.
                mWindow.Progress = mCurIterationId * 100 / mNumIterations;
            }
            // Install complete
            else
            {
                // This branch runs on the call after the last unit and also forces 100 when there
                // were no units.
                mWindow.Progress = 100;
                mWindow.ContentName = "";
                mWindow.LogOutput = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Install:Done");
                mWindow.Finished = true;
                Simulator.DestroyObject(ObjectId);
            }
        }

        public override void Dispose()
        {
            if (mContentManagerModel != null)
            {
                mContentManagerModel.Shutdown();
                // Nulling the model after Shutdown keeps a second Dispose from shutting it down
                // again.
                mContentManagerModel = null;
            }
            base.Dispose();
        }
    }
}
