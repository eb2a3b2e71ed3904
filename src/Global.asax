<%@ Application Codebehind="Global.asax.cs" Inherits="AMESRestful.WebApiApplication" Language="C#" %>
