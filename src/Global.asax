<%@ Application Language="C#" Inherits="SolsaRa.Global" %>
