/*
 * Image scope bits that combine with |. For example, IconThumbnail is Icon 16 + Thumbnail 2 = 18,
 * and FreeTextRestricted is 4 + 8 = 12.
 */
namespace ImageStoreNET.Classes.Handlers
{
	public enum ImageScopes
	{
		None						= 0,
		Default					= 1,
		Thumbnail				= 2,
		FreeText				= 4,
		SystemRestricted = 8,
		Icon						=  16,
		Small						=  32,
		Big							=  64,
		IconThumbnail		= Icon | Thumbnail,
		SmallThumbnail	= Small | Thumbnail,
		BigThumbnail		= Big | Thumbnail,
		FreeTextRestricted = FreeText | SystemRestricted,
		ImageProperty		=  128,
		ImageList				=  256,
		Download				=	 512,
    LinkIconImage   = 1024
	}
}
