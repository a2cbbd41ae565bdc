// The ImageVault tool of the HTML editor: OpenImageVault, the click of the tool, opens the ImageVault dialog
// (DialogManager.js) and puts the images it answers with (their addresses) in place of the selection of the editor's
// text area. A selection of more than one image can't be edited at the same time.
function OpenImageVault( editorId, basePath, canNotEditObjectSelectionMessage ){
	var area = document.getElementById( editorId + '_html' );
	if( !area ){
		return;
	}
	var start = area.selectionStart;
	var end = area.selectionEnd;
	var images = area.value.substring( start, end ).match( /<img\b/gi );
	if( images && images.length > 1 ){
		alert( canNotEditObjectSelectionMessage );
		return;
	}
	var url = basePath + 'ImageStoreNET/Edit/Default2.aspx?timestamp=' + ( new Date() ).getTime();
	IV.OpenDialog( url, function( ret ){
		if( !ret || !ret.length ){
			return;
		}
		var html = '';
		for( var i = 0; i < ret.length; i++ ){
			html += '<img src="' + String( ret[ i ] ).replace( /&/g, '&amp;' ).replace( /"/g, '&quot;' ) + '" alt="" />';
		}
		area.value = area.value.substring( 0, start ) + html + area.value.substring( end );
	}, null, 'width=830,height=710,resizable=yes,scrollbars=no' );
}
