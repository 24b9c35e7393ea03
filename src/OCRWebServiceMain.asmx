<%@ WebService Language="C#" CodeBehind="OCRWebServiceMain.asmx.cs" Class="OCRWebService.OCRWebServiceMain" %>
