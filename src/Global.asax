<%@ Application Inherits="AutoVille.MvcApplication" %>
