<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's icons view: the HTML inside the root element, an image with its name per file. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" />
	<xsl:param name="baseUrl" />
	<xsl:template match="/directory">
		<div>
			<xsl:for-each select="file">
				<div class="icon" title="{@name}">
					<img src="{$baseUrl}/{@name}" alt="{@name}" />
					<span><xsl:value-of select="@name" /></span>
				</div>
			</xsl:for-each>
		</div>
	</xsl:template>
</xsl:stylesheet>
