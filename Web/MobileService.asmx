<%@ WebService Language="C#" Class="MobileService.MobileService" %>
