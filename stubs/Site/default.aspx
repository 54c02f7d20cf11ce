<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage" %>
<%@ Register TagPrefix="WeatherStation" Namespace="BraleTo.SharePoint.WeatherStation" Assembly="BraleTo.SharePoint.WeatherStation" %>
<%-- Stand-in of a SharePoint web part page (not SharePoint): the Weather Station web part, with the tool pane of the stand-in page class. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Home - Weather Station</title>
</head>
<body>
    <form id="WebPartPage" runat="server">
        <p><a href="/_layouts/ManageFeatures.aspx">Site collection features</a> | <a href="?ToolPaneView=2&amp;WebPartID=WeatherStation">Edit Web Part</a></p>
        <WeatherStation:WeatherStationWebPart ID="WeatherStation" runat="server" />
    </form>
</body>
</html>
