// The script of the ActiveX/Silverlight upload in ChangeOriginal.aspx (its original is lost): the master page calls
// initStuff() when the page has loaded; the form upload needs nothing more.
function initStuff() {
}
