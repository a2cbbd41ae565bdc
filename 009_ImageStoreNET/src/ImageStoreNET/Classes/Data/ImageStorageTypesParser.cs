/*
 * Maps a storage-type name to ImageStorageTypes, ignoring case and surrounding spaces.
 */
using System;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class ImageStorageTypesParser
	{
		public static ImageStorageTypes Parse(string type, ImageStorageTypes defaultType)
		{
			if(type == null)
			{
				return defaultType;
			}

			// Null and any unlisted name both yield the caller's defaultType, so 'Edited ' gives
			// Edited while 'edit' gives defaultType.
			switch(type.ToLower().Trim())
			{
				case "original":
					return ImageStorageTypes.Original;

				case "edited":
					return ImageStorageTypes.Edited;

				case "converted":
					return ImageStorageTypes.Converted;

				case "external":
					return ImageStorageTypes.External;

				case "temporary":
					return ImageStorageTypes.Temporary;

				case "shoppingorder":
					return ImageStorageTypes.ShoppingOrder;

				case "extensions":
					return ImageStorageTypes.Extensions;

				default:
					return defaultType;
			}
		}
	}
}
