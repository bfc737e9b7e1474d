<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text"/>
  <xsl:template match="/">
    <xsl:text>&lt;%&#10;</xsl:text>
    <xsl:for-each select="JaldetiaConfigurationSettings/ASPS/*">
      <xsl:value-of select="local-name()"/> = "<xsl:value-of select="."/>"<xsl:text>&#10;</xsl:text>
    </xsl:for-each>
    <xsl:text>%&gt;&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
