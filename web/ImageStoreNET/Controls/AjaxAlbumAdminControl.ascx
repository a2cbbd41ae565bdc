<%@ Control Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.Controls.AjaxAlbumAdminControl" %>
<div id="<%= ClientID %>Properties"></div>
<div id="<%= ClientID %>Rights"></div>
<script type="text/javascript">
	var <%= ClientID %>AlbumId = 0;
	var <%= ClientID %>ParentId = 0;

	function <%= ClientID %>Show(response) {
		<%= ClientID %>AlbumId = response.AlbumID;
		<%= ClientID %>ParentId = response.ParentID;
		document.getElementById('<%= ClientID %>Properties').innerHTML = response.HTML;
	}

	function <%= ClientID %>ShowRights(response) {
		document.getElementById('<%= ClientID %>Rights').innerHTML = response.HTML;
	}

	function <%= ClientID %>AdministerAlbum(albumId) {
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.ShowAlbumAdmin(albumId, '<%= ClientID %>', <%= ClientID %>Show);
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.ShowAlbumRights(albumId, '<%= ClientID %>', <%= ClientID %>ShowRights);
	}

	function <%= ClientID %>NewAlbum(parentAlbumId) {
		document.getElementById('<%= ClientID %>Rights').innerHTML = '';
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.NewAlbum(parentAlbumId, '<%= ClientID %>', <%= ClientID %>Show);
	}

	function <%= ClientID %>Values(name) {
		var values = [];
		var boxes = document.getElementsByName(name);
		for (var i = 0; i < boxes.length; i++) {
			if (boxes[i].checked) {
				values.push(boxes[i].value);
			}
		}
		return values;
	}

	function <%= ClientID %>Save(albumId, parentId) {
		var name = document.getElementById('<%= ClientID %>txtAlbum').value;
		if (name.length == 0) {
			alert('<%= HttpUtility.JavaScriptStringEncode(ErrorValidatingAlbumName) %>');
			return;
		}
		var required = <%= ClientID %>Values('requiredInAlbum_');
		var altText = <%= ClientID %>Values('useAsAltText');
		var metaData = <%= ClientID %>Values('SelectedMetaData');
		for (var i = 0; i < metaData.length; i++) {
			var id = metaData[i];
			var isRequired = false;
			for (var j = 0; j < required.length; j++) {
				isRequired = isRequired || required[j] == id;
			}
			metaData[i] = id + '#' + isRequired + '#' + (altText.length > 0 && altText[0] == id);
		}
		var notify = document.getElementsByName('NotifyDaysBeforeArchive');
		var size = document.getElementById('<%= ClientID %>txtAlbumSizeRestriction');
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.SaveAlbum(albumId, parentId, name,
			document.getElementById('<%= ClientID %>txtAlbumDesc').value, metaData,
			<%= ClientID %>Values('SelectedConversionFormat'), notify.length > 0 ? notify[0].value : '',
			size ? parseInt(size.value, 10) || 0 : 0, <%= ClientID %>Show);
	}

	function <%= ClientID %>SavaAlbum() {
		<%= ClientID %>Save(<%= ClientID %>AlbumId, <%= ClientID %>ParentId);
	}

	function <%= ClientID %>SaveNewAlbum() {
		<%= ClientID %>Save(0, <%= ClientID %>AlbumId);
	}

	var <%= ClientID %>DeleteStep = 0;

	function <%= ClientID %>DeleteAlbum() {
		if (confirm('<%= HttpUtility.JavaScriptStringEncode(ConfirmAlbumDelete) %>')) {
			<%= ClientID %>DeleteStep = 0;
			<%= ClientID %>Delete();
		}
	}

	function <%= ClientID %>Delete() {
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.DeleteAlbum(<%= ClientID %>AlbumId, <%= ClientID %>DeleteStep > 0,
			<%= ClientID %>DeleteStep > 1, <%= ClientID %>Deleted);
	}

	// An album id in the answer asks for the next step (its text is the question): the files and sub albums, then the used files
	function <%= ClientID %>Deleted(response) {
		if (response.AlbumID != 0) {
			if (<%= ClientID %>DeleteStep < 2 && confirm(response.HTML)) {
				<%= ClientID %>DeleteStep++;
				<%= ClientID %>Delete();
			}
			return;
		}
		document.getElementById('<%= ClientID %>Properties').innerHTML = response.HTML;
		document.getElementById('<%= ClientID %>Rights').innerHTML = '';
	}

	function <%= ClientID %>Rights() {
		var rights = {};
		var names = [];
		var boxes = document.getElementById('<%= ClientID %>Rights').getElementsByTagName('input');
		for (var i = 0; i < boxes.length; i++) {
			var box = boxes[i];
			if (box.type != 'checkbox' || box.name.indexOf('type=') != 0) {
				continue;
			}
			var key = box.name.replace('NAME=', ':NAME=');
			if (!rights[key]) {
				rights[key] = key;
				names.push(key);
			}
			if (box.checked) {
				rights[key] += ':' + box.value;
			}
		}
		var list = [];
		for (var n = 0; n < names.length; n++) {
			list.push(rights[names[n]]);
		}
		return list;
	}

	function <%= ClientID %>SaveRights(recursive) {
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.SaveRights(<%= ClientID %>AlbumId, <%= ClientID %>Rights(), recursive,
			function () { <%= ClientID %>AdministerAlbum(<%= ClientID %>AlbumId); });
	}

	function <%= ClientID %>ModifyRights(increase) {
		ImageStoreNET.WS.Ajax.AjaxAlbumAdmin.ModifyRights(<%= ClientID %>AlbumId, <%= ClientID %>Rights(), increase,
			function () { <%= ClientID %>AdministerAlbum(<%= ClientID %>AlbumId); });
	}
</script>
