// ImageVault's dialog manager, included by the property controls, the GUI plug-in and the editor tools.
// IV.OpenDialog( url, callback, args, features, language ) opens an ImageVault dialog in the language given (the IVLang
// cookie that the dialog pages read) and hands the dialog's answer, the window.returnValue it sets before it closes,
// to callback. args reach the dialog as window.dialogArguments; features are those of window.open.
var IV = window.IV || {};

IV.OpenDialog = function( url, callback, args, features, language ){
	if( language ){
		document.cookie = 'IVLang=' + encodeURIComponent( language ) + '; path=/';
	}
	if( window.showModalDialog ){
		// width=830,height=710,scrollbars=no becomes dialogWidth:830px;dialogHeight:710px;scroll:no
		var modalFeatures = String( features || '' ).replace( /\s/g, '' ).replace( /scrollbars=/, 'scroll=' )
			.replace( /\b(width|height)=(\d+)/g, function( all, name, size ){
				return 'dialog' + name.charAt( 0 ).toUpperCase() + name.substring( 1 ) + '=' + size + 'px';
			} ).replace( /=/g, ':' ).replace( /,/g, ';' );
		var ret = window.showModalDialog( url, args, modalFeatures );
		if( callback ){
			callback( ret );
		}
		return;
	}
	var dialog = window.open( url, '', features );
	if( !dialog ){
		return;
	}
	dialog.dialogArguments = args;
	var answer;
	var timer = window.setInterval( function(){
		try{
			if( dialog.returnValue !== undefined ){
				answer = dialog.returnValue;
			}
		}catch( e ){
		}
		if( dialog.closed ){
			window.clearInterval( timer );
			if( callback ){
				callback( answer );
			}
		}
	}, 200 );
};
