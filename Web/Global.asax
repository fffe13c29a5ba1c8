<%@ Application Codebehind="Global.asax.cs" Inherits="VelnoNor.WebApplication.Global" Language="C#" %>
