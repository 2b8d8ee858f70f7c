/*
 * Wraps a native scene window used to show Sims. Each call is forwarded with the window handle to
 * a utility object read once from the app domain. InitScene must succeed before AddObject, which
 * throws otherwise; removal, framing and camera calls do not check it.
 */
using System;
using Sims3.UI;

namespace Sims3.SimIFace.CAS
{
    public sealed class BabyMakerSceneWindow : Window
    {
        /// <summary>
        /// Read from the app-domain data slot in the static constructor and shared by every
        /// instance.
        /// </summary>
        private static ICASUtils gUtils;
        private bool bInit;

        static BabyMakerSceneWindow()
        {
            gUtils = (ICASUtils)AppDomain.CurrentDomain.GetData("CASUtils");
        }

        public BabyMakerSceneWindow(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Initialises at most once. After a true result, later calls return true without calling
        /// down again, while a false result lets the next call retry.
        /// </summary>
        public bool InitScene()
        {
            if (bInit == false)
            {
                Simulator.CheckYieldingContext();
                bInit = gUtils.InitScene(WinHandle);
            }
            return bInit;
        }

        public bool SceneLoaded
        {
            get { return gUtils.IsSceneLoaded(WinHandle); }
        }

        public void AddObject(ObjectGuid scriptHandle)
        {
            if (!bInit)
            {
                throw new ApplicationException("Init the scene before adding objects!");
            }
            else
            {
                gUtils.AddObjectToBabyMakerSceneWindow(WinHandle, scriptHandle);
            }
        }

            //babymaker set up sim head animation
        public static void SetupSimHeadAnimation(  ObjectGuid scriptHandle  )
        {
            gUtils.AddPieMenuTweakEvalNodeToObject(scriptHandle);
        }
        
            //babymaker remove this sim
        public void RemoveObject(ObjectGuid scriptHandle)
        {
            gUtils.RemoveObjectFromBabyMakerSceneWindow(WinHandle, scriptHandle);
        }

        public void FrameAll()
        {
            gUtils.FrameAll(WinHandle);
        }

        public void FrameBound(Vector3 min, Vector3 max)
        {
            gUtils.FrameBound(WinHandle, min, max);
        }

        public void FrameHead()
        {
            gUtils.FrameHead(WinHandle);
        }

        public void SetupSimHeadScene(Vector2 cursorDelta)
        {
            gUtils.SetupSimHeadScene(WinHandle, cursorDelta.x, cursorDelta.y);
        }

        public void SetCameraOrientation(float yaw, float pitch, float roll, float zoom)
        {
            gUtils.SetCameraOrientation(WinHandle, yaw, pitch, roll, zoom);
        }
    }
}
