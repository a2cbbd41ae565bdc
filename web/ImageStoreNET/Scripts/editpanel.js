// The edit control of the ImageVault image property (ImageType): new ImageVaultNet_ImageType( ... ) joins its hidden
// value (image address~width~alt text), the preview, the alt text box and the select and clear buttons. Select opens
// the ImageVault dialog (DialogManager.js) for one image, which answers with the addresses of the chosen images.
function ImageVaultNet_ImageType( dataId, previewId, altTextId, selectId, clearId, noImageUrl, invalidFormatMessage, basePath, cropRatio, language ){
	var data = document.getElementById( dataId );
	var preview = document.getElementById( previewId );
	var altText = document.getElementById( altTextId );
	var value = data.value.split( '~' );

	var setValue = function(){
		data.value = value[ 0 ] ? value[ 0 ] + '~' + ( value[ 1 ] || '' ) + '~' + altText.value : '';
	};
	altText.onchange = setValue;

	document.getElementById( clearId ).onclick = function(){
		value = [ '' ];
		preview.src = noImageUrl;
		setValue();
		return false;
	};

	document.getElementById( selectId ).onclick = function(){
		// applicationMode2 56: one image, no links, no other files
		var url = basePath + 'ImageStoreNET/Edit/Default2.aspx?applicationMode2=56&timestamp=' + ( new Date() ).getTime() +
			( cropRatio ? '&IVEditorCropRatio=' + encodeURIComponent( cropRatio ) : '' );
		IV.OpenDialog( url, function( ret ){
			if( !ret || !ret.length ){
				return;
			}
			if( typeof ret[ 0 ] != 'string' ){
				alert( invalidFormatMessage );
				return;
			}
			value = [ ret[ 0 ], '' ];
			preview.src = ret[ 0 ];
			setValue();
		}, null, 'width=830,height=710,resizable=yes,scrollbars=no', language );
		return false;
	};
}
