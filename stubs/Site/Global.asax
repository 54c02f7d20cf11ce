<%@ Application Inherits="Microsoft.SharePoint.ApplicationRuntime.SPHttpApplication" %>
<%-- Stand-in of a SharePoint web application (not SharePoint): its application starts the in-process timer service. --%>
