<%@ Control Language="C#" %>
<table class="ccws-table" cellspacing="0">
    <tr>
        <td id="TitleCell" runat="server" class="ccws-title"></td>
        <th><asp:Literal ID="lblDayOneName" runat="server" /><br /><asp:Image ID="imgDayOneConditionSymbol" runat="server" CssClass="ccws-condition" /><asp:Literal ID="litDayOneConditionSymbol" runat="server" /></th>
        <th><asp:Literal ID="lblDayTwoName" runat="server" /><br /><asp:Image ID="imgDayTwoConditionSymbol" runat="server" CssClass="ccws-condition" /><asp:Literal ID="litDayTwoConditionSymbol" runat="server" /></th>
        <th><asp:Literal ID="lblDayThreeName" runat="server" /><br /><asp:Image ID="imgDayThreeConditionSymbol" runat="server" CssClass="ccws-condition" /><asp:Literal ID="litDayThreeConditionSymbol" runat="server" /></th>
    </tr>
    <tr id="MaxTempContainer" runat="server">
        <td class="ccws-label"><asp:Literal runat="server" Text="<%$ Resources:CcWeatherStation, Webpart_Hi %>" /></td>
        <td><asp:Literal ID="lblDayOneMaxTemperatureC" runat="server" /> / <asp:Literal ID="lblDayOneMaxTemperatureF" runat="server" /></td>
        <td><asp:Literal ID="lblDayTwoMaxTemperatureC" runat="server" /> / <asp:Literal ID="lblDayTwoMaxTemperatureF" runat="server" /></td>
        <td><asp:Literal ID="lblDayThreeMaxTemperatureC" runat="server" /> / <asp:Literal ID="lblDayThreeMaxTemperatureF" runat="server" /></td>
    </tr>
    <tr id="MinTempContainer" runat="server">
        <td class="ccws-label"><asp:Literal runat="server" Text="<%$ Resources:CcWeatherStation, Webpart_Lo %>" /></td>
        <td><asp:Literal ID="lblDayOneMinTemperatureC" runat="server" /> / <asp:Literal ID="lblDayOneMinTemperatureF" runat="server" /></td>
        <td><asp:Literal ID="lblDayTwoMinTemperatureC" runat="server" /> / <asp:Literal ID="lblDayTwoMinTemperatureF" runat="server" /></td>
        <td><asp:Literal ID="lblDayThreeMinTemperatureC" runat="server" /> / <asp:Literal ID="lblDayThreeMinTemperatureF" runat="server" /></td>
    </tr>
    <tr id="PrecipContainer" runat="server">
        <td class="ccws-label"><asp:Literal runat="server" Text="<%$ Resources:CcWeatherStation, Webpart_Chanceofprecipitation %>" /></td>
        <td><asp:Literal ID="lblDayOnePrecipChance" runat="server" /></td>
        <td><asp:Literal ID="lblDayTwoPrecipChance" runat="server" /></td>
        <td><asp:Literal ID="lblDayThreePrecipChance" runat="server" /></td>
    </tr>
    <tr>
        <td id="ListCell" runat="server" class="ccws-list" colspan="4">
            <asp:DropDownList ID="ddlCountrySelection" runat="server" AutoPostBack="true" />
            <asp:DropDownList ID="ddlRegionSelection" runat="server" AutoPostBack="true" />
            <asp:Literal ID="Message" runat="server" />
        </td>
    </tr>
</table>
