<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's details view: a grid with a row per image (name, type, size); a row's id is the image's URL. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" />
	<xsl:param name="baseUrl" />
	<xsl:template match="/directory">
		<table>
			<columns>
				<column name="name">Name</column>
				<column name="extension">Type</column>
				<column name="filelength">Size</column>
			</columns>
			<xsl:for-each select="file">
				<tr id="{$baseUrl}/{@name}">
					<td><xsl:value-of select="@name" /></td>
					<td><xsl:value-of select="@extension" /></td>
					<td><xsl:value-of select="@filelength" /></td>
				</tr>
			</xsl:for-each>
		</table>
	</xsl:template>
</xsl:stylesheet>
