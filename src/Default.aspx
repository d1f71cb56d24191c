<%@ Page Language="C#" Inherits="HealthMonitoring._Default" %>
<html>
<body>
    <form id="form1" runat="server">
        A health event has been raised; see the site's log.
    </form>
</body>
</html>
