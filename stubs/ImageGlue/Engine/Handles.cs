// Stand-in for WebSupergoo ImageGlue (not the real product): the Int32 image handles of the COM layer
// (Canvas.Image, Pattern, DrawCanvas, SetChannel), a table from number to canvas.
using System;
using System.Collections.Generic;

namespace WebSupergoo.Drawing
{
	internal class Handles
	{
		private static Dictionary<int, WeakReference> mTable = new Dictionary<int, WeakReference>();
		private static int mLast;

		internal static int Add(object theObject)
		{
			lock (mTable) {
				mLast++;
				mTable[mLast] = new WeakReference(theObject);
				return mLast;
			}
		}

		internal static object Get(int theHandle)
		{
			lock (mTable) {
				WeakReference reference;
				object found = mTable.TryGetValue(theHandle, out reference) ? reference.Target : null;
				if (found == null) throw new ArgumentException("No image has the handle " + theHandle + ".");
				return found;
			}
		}

		internal static void Remove(int theHandle)
		{
			lock (mTable) {
				mTable.Remove(theHandle);
			}
		}
	}
}
