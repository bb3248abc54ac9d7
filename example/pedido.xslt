<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
  <xsl:output method="xml" indent="yes"/>
  <xsl:template match="/Pedido">
    <soap:Envelope>
      <soap:Body>
        <AltaPedido>
          <Numero><xsl:value-of select="Numero"/></Numero>
          <Cliente><xsl:value-of select="Cliente/Nombre"/></Cliente>
          <xsl:for-each select="Lineas/Linea">
            <Linea articulo="{Articulo}" cantidad="{Cantidad}"/>
          </xsl:for-each>
        </AltaPedido>
      </soap:Body>
    </soap:Envelope>
  </xsl:template>
</xsl:stylesheet>
