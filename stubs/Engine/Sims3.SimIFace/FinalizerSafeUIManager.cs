// Stand-in for the host: the native UI manager as the UI reaches it. The UI's finalizers run on the
// garbage collector's thread, outside the turn of the frame and the tasks; what they ask of the native
// UI waits for the start of the next frame, as the native side keeps one caller at a time.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Sims3.SimIFace
{
	public class FinalizerSafeUIManager : DispatchProxy
	{
		private static Thread sFinalizerThread;
		private NativeUIManager mManager;

		private sealed class Probe
		{
			~Probe()
			{
				sFinalizerThread = Thread.CurrentThread;
			}
		}

		public static IUIManager Create(NativeUIManager manager)
		{
			MakeProbe();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			IUIManager proxy = DispatchProxy.Create<IUIManager, FinalizerSafeUIManager>();
			((FinalizerSafeUIManager)(object)proxy).mManager = manager;
			return proxy;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void MakeProbe()
		{
			new Probe();
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			if (Thread.CurrentThread == sFinalizerThread)
			{
				mManager.Defer(() => method.Invoke(mManager, args));
				return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
			}
			try
			{
				return method.Invoke(mManager, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
