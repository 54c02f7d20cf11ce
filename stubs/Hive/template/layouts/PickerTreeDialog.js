// Stand-in of SharePoint's list picker dialog (not SharePoint's own): it asks for the title of a list
// of the web and hands the web's server relative URL and that title to the callback.
function LaunchPickerTreeDialog(title, text, filter, anchor, siteUrl, lastSelection, featureId, errorString, iconUrl, sourceItemId, callback) {
    var list = window.prompt('Title of a list in ' + siteUrl + ':', '');
    if (list) {
        callback([siteUrl, list]);
    }
}
