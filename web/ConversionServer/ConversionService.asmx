<%@ WebService Class="Aras.ConversionFramework.ConversionServer.ConversionService" %>
