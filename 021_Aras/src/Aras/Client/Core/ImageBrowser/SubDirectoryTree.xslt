<?xml version="1.0" encoding="utf-8"?>
<!-- The image browser's folder tree: one node per directory, its path (relative to the application root) as id. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" />
	<xsl:template match="/root">
		<tree>
			<xsl:apply-templates select="directory" />
		</tree>
	</xsl:template>
	<xsl:template match="directory">
		<node id="{@rootRelativePath}" label="{@name}">
			<xsl:apply-templates select="directory" />
		</node>
	</xsl:template>
</xsl:stylesheet>
