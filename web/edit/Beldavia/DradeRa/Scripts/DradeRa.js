/*
 * DradeRa, the Beldavia link editor.
 * In the HTML editor: OpenDradeRa, the click of the link tool, opens the dialog for the link around the selection
 * of the editor's text area and writes back the link it returns.
 * In the dialog (DradeRa.aspx): the target tabs, the link plug-ins' radio buttons, and the value handed back:
 * { url, target, cssClass, image, alt, icon } or { clearSelection : true }.
 */

function OpenDradeRa( editorId, editUrl, dialogParams, pageFolderID, iconPath, hideImages, hideText, pageID, parentID ){
	var area = document.getElementById( editorId + '_html' );
	if( !area ){
		return;
	}
	var start = area.selectionStart;
	var end = area.selectionEnd;
	var selection = area.value.substring( start, end );
	var link = DradeRaParseLink( selection );

	var url = editUrl + 'Beldavia/DradeRa/DradeRa.aspx?PageFolderID=' + pageFolderID +
		'&PageID=' + pageID + '&parrentID=' + parentID +
		'&url=' + encodeURIComponent( link.url ) + '&image=' + encodeURIComponent( link.image ) +
		'&target=' + encodeURIComponent( link.target ) + '&cssClass=' + encodeURIComponent( link.cssClass ) +
		'&timestamp=' + ( new Date() ).getTime();

	var callback = function( ret ){
		if( !ret ){
			return;
		}
		var html;
		if( ret.clearSelection ){
			html = link.text;
		}else{
			var content = link.text;
			if( ret.image && hideImages != 'true' ){
				content = '<img src="' + DradeRaAttribute( ret.image ) + '" alt="' + DradeRaAttribute( ret.alt ) + '" />';
			}
			if( ret.icon ){
				content = '<img src="' + DradeRaAttribute( ret.icon ) + '" alt="" />' + content;
			}
			html = '<a href="' + DradeRaAttribute( ret.url ) + '"' +
				( ret.target ? ' target="' + DradeRaAttribute( ret.target ) + '"' : '' ) +
				( ret.cssClass ? ' class="' + DradeRaAttribute( ret.cssClass ) + '"' : '' ) + '>' + content + '</a>';
		}
		area.value = area.value.substring( 0, start ) + html + area.value.substring( end );
	};

	if( window.showModalDialog ){
		callback( window.showModalDialog( url, { hideInformation : hideText == 'true' && hideImages == 'true' }, dialogParams ) );
	}else{
		window.DradeRaCallback = callback;
		window.open( url, 'DradeRa', 'width=450,height=410,resizable=yes,scrollbars=yes' );
	}
}

// The parts of a link in HTML: <a href="url" target=".." class=".."><img src="image" />text</a>, or just text.
function DradeRaParseLink( html ){
	var link = { url : '', image : '', target : '', cssClass : '', text : html };
	var match = /^\s*<a\s([^>]*)>([\s\S]*)<\/a>\s*$/i.exec( html );
	if( match ){
		link.url = DradeRaAttributeOf( match[ 1 ], 'href' );
		link.target = DradeRaAttributeOf( match[ 1 ], 'target' );
		link.cssClass = DradeRaAttributeOf( match[ 1 ], 'class' );
		link.text = match[ 2 ];
		var image = /<img\s([^>]*)>/i.exec( match[ 2 ] );
		if( image ){
			link.image = DradeRaAttributeOf( image[ 1 ], 'src' );
		}
	}
	return link;
}

function DradeRaAttributeOf( attributes, name ){
	var match = new RegExp( '\\b' + name + '\\s*=\\s*("([^"]*)"|\'([^\']*)\')', 'i' ).exec( attributes );
	if( !match ){
		return '';
	}
	return match[ 2 ] != null ? match[ 2 ] : match[ 3 ];
}

function DradeRaAttribute( value ){
	return String( value == null ? '' : value ).replace( /&/g, '&amp;' ).replace( /"/g, '&quot;' ).replace( /</g, '&lt;' );
}

/* The dialog */

function DradeRaInit( activeTab ){
	DradeRaShowTab( activeTab >= 0 && activeTab <= 2 ? activeTab : 0 );
	var args = window.dialogArguments;
	if( args && args.hideInformation ){
		document.getElementById( 'linkArea' ).style.display = 'none';
	}
}

function DradeRaShowTab( index ){
	for( var i = 0; i <= 2; i++ ){
		document.getElementById( 'targetPage' + i ).style.display = ( i == index ? '' : 'none' );
	}
}

// A link plug-in got a new value: its radio button (link or target) becomes the chosen one.
function DradeRaPluginValueChanged( uniquePluginName ){
	var radio = document.getElementById( 'targetRadio' + uniquePluginName ) || document.getElementById( 'linkRadio' + uniquePluginName );
	if( radio ){
		radio.checked = true;
	}
}

// The page browser of edit mode writes the page id into targetLocalPageInputValue; the page's address comes back
// from DradeRa.aspx?ActionMode=1&Action=pageurl in the hidden frame, through DradeRaSetPageUrl.
function DradeRaSelectPage( openPageBrowser ){
	var before = document.getElementById( 'targetLocalPageInputValue' ).value;
	openPageBrowser();
	var pageId = document.getElementById( 'targetLocalPageInputValue' ).value;
	if( pageId && pageId != before ){
		var language = document.getElementById( 'linkLanguage' );
		document.getElementById( 'actionFrame' ).src = 'DradeRa.aspx?ActionMode=1&Action=pageurl&CallbackFunction=DradeRaSetPageUrl&pageid=' +
			encodeURIComponent( pageId ) + ( language ? '&epslanguage=' + encodeURIComponent( language.value ) : '' );
	}
}

function DradeRaSetPageUrl( url ){
	document.getElementById( 'localPageLinkURL' ).value = url;
	document.getElementById( 'targetRadioLocalPage' ).checked = true;
}

function DradeRaSelectFile( fileManagerUrl ){
	var ret = window.showModalDialog ? window.showModalDialog( fileManagerUrl, null, 'dialogWidth:600px;dialogHeight:500px;resizable:yes;status:no;help:no' ) : null;
	if( ret ){
		document.getElementById( 'localUnifiedFile' ).value = ret;
		document.getElementById( 'targetRadioUploadFile' ).checked = true;
	}
}

function DradeRaChecked( name ){
	var radios = document.getElementsByName( name );
	for( var i = 0; i < radios.length; i++ ){
		if( radios[ i ].checked ){
			return radios[ i ];
		}
	}
	return null;
}

function DradeRaOk(){
	var target = DradeRaChecked( 'targetRadio' );
	if( !target ){
		return;
	}
	var url = document.getElementById( target.value ).value;
	if( target.id == 'targetRadioEmail' ){
		url = 'mailto:' + url;
	}else if( target.id == 'targetRadioAnchor' ){
		url = '#' + url;
	}
	var ret = { url : url, target : document.getElementById( 'targetFrame' ).value, cssClass : document.getElementById( 'cssClass' ).value,
		image : '', alt : document.getElementById( 'altText' ).value, icon : '' };
	var link = DradeRaChecked( 'linkRadio' );
	if( link && link.value && document.getElementById( 'linkArea' ).style.display != 'none' ){
		ret.image = document.getElementById( link.value ).value;
	}
	var icon = document.getElementById( 'linkIcon' );
	if( icon ){
		ret.icon = icon.value;
	}
	DradeRaClose( ret );
}

function DradeRaDelete(){
	DradeRaClose( { clearSelection : true } );
}

function DradeRaClose( ret ){
	window.returnValue = ret;
	if( ret && window.opener && window.opener.DradeRaCallback ){
		window.opener.DradeRaCallback( ret );
	}
	window.close();
}
