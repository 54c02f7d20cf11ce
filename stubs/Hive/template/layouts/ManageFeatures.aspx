<%@ Page Language="C#" Inherits="Microsoft.SharePoint.ApplicationPages.ManageFeaturesPage" %>
<%-- Stand-in of SharePoint's Site collection features page (not SharePoint): lists the hive's site collection features with Activate or Deactivate. --%>
