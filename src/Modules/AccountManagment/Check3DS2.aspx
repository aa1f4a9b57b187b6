<%@ Page Language="C#" Inherits="SolsaRa.Check3DS2" %>
