// Se.AlteTec.Web.JScript.Functions: client functions of the Se.AlteTec web controls.

// The image a toolbar button shows for its state (attributes disabled, selected) and the mouse.
function toolbarButtonImage(button, mouseOver)
{
	if (button.getAttribute("buttonDisabled") == "true")
		return button.getAttribute("disabledImage");
	var selected = button.getAttribute("selected") == "true";
	var name = mouseOver ? (selected ? "mouseOverSelectedImage" : "mouseOverImage") : (selected ? "selectedImage" : "image");
	return button.getAttribute(name) || button.getAttribute("image");
}

function toolbarButtonOver(button)
{
	button.src = toolbarButtonImage(button, true);
}

function toolbarButtonOut(button)
{
	button.src = toolbarButtonImage(button, false);
}

// Returns false for a disabled button; toggles a toggleable one.
function toolbarButtonClick(button)
{
	if (button.getAttribute("buttonDisabled") == "true")
		return false;
	if (button.getAttribute("toggleable") == "true")
		button.setAttribute("selected", button.getAttribute("selected") == "true" ? "false" : "true");
	button.src = toolbarButtonImage(button, true);
	return true;
}

function toolbarButtonSetDisabled(button, disabled)
{
	button.setAttribute("buttonDisabled", disabled ? "true" : "false");
	button.src = toolbarButtonImage(button, false);
}

// Shows or hides the child list of a tree view node; icon is the node's icon image.
function treeViewToggle(icon)
{
	var lists = icon.parentNode.getElementsByTagName("ul");
	if (lists.length == 0)
		return;
	var expand = lists[0].style.display == "none";
	lists[0].style.display = expand ? "" : "none";
	icon.src = icon.getAttribute(expand ? "expandedIcon" : "icon");
}
