/*
 * Converts a native VARIANT pointer into a managed object in one direction only. It reads the
 * value, clears the VARIANT and frees the block in the same call, so the other cleanup methods
 * have nothing left to do.
 */
using System.Runtime.InteropServices;

namespace Sims3.UI
{
	[ComVisible(false)]
	internal sealed class StringFromVariantMarshaler : ICustomMarshaler
	{
		private static StringFromVariantMarshaler sInstance = new StringFromVariantMarshaler();

		[DllImport("oleaut32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		private static extern int VariantClear(nint pvarg);

		/// <summary>
		/// The cookie is ignored, and every call returns the same shared instance.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			return sInstance;
		}

		public void CleanUpManagedData(object ManagedObj)
		{
		}

		public void CleanUpNativeData(nint pNativeData)
		{
		}

		/// <summary>
		/// A zero pointer yields null. Otherwise the block is freed with FreeHGlobal, so the native
		/// side must allocate it in a form that call can release.
		/// </summary>
		public object MarshalNativeToManaged(nint pNativeData)
		{
			if (pNativeData == System.IntPtr.Zero)
			{
				return null;
			}
			object result = Marshal.GetObjectForNativeVariant(pNativeData);
			VariantClear(pNativeData);
			Marshal.FreeHGlobal(pNativeData);
			return result;
		}

		/// <summary>
		/// Managed-to-native conversion is not supported here and always yields a zero pointer.
		/// </summary>
		public nint MarshalManagedToNative(object ManagedObj)
		{
			return System.IntPtr.Zero;
		}

		public int GetNativeDataSize()
		{
			return 0;
		}
	}
}
