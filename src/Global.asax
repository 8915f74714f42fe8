<%@ Application Codebehind="Global.asax.cs" Inherits="OPS_SimpleExample_ASP.MvcApplication" Language="C#" %>
