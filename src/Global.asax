<%@ Application Language="C#" Inherits="HealthMonitoring.Global" %>
