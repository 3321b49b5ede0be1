<%@ Application Codebehind="Global.asax.cs" Inherits="obderio.MvcApplication" Language="C#" %>
