// The formatting list of the HTML editor (ImageCssPlugin): insertCssDropdown puts a list in the tool's place,
// AddFormattingOptionIV adds a choice to it, and a choice is applied to the selection of the editor's text area.
// REMOVEFORMAT removes the tags of the selection but those the configuration keeps (window.unformatPreservedTagsFromConfig).
function insertCssDropdown( editorId, container ){
	var list = document.createElement( 'select' );
	list.id = editorId + '_ImageCss';
	list.options.add( new Option( '', '' ) );
	list.onchange = function(){
		var area = document.getElementById( editorId + '_html' );
		if( list.value == 'REMOVEFORMAT' && IsCssDropdownEnabled( editorId, container ) ){
			var kept = ',' + String( window.unformatPreservedTagsFromConfig || '' ).replace( /\s/g, '' ).toLowerCase() + ',';
			var start = area.selectionStart;
			var end = area.selectionEnd;
			var text = area.value.substring( start, end ).replace( /<\/?([a-z][a-z0-9]*)\b[^>]*>/gi, function( tag, name ){
				return kept.indexOf( ',' + name.toLowerCase() + ',' ) >= 0 ? tag : '';
			} );
			area.value = area.value.substring( 0, start ) + text + area.value.substring( end );
		}
		list.selectedIndex = 0;
	};
	container.appendChild( list );
}

function AddFormattingOptionIV( text, value, editorId ){
	var list = document.getElementById( editorId + '_ImageCss' );
	if( list ){
		list.options.add( new Option( text, value ) );
	}
}

// The list applies to a selection of the editor's text.
function IsCssDropdownEnabled( editorId, container ){
	var area = document.getElementById( editorId + '_html' );
	return area != null && area.selectionEnd > area.selectionStart;
}
