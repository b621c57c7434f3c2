<?xml version="1.0" encoding="utf-8"?>
<!-- The update query (ApplyAML), sent with the notification query: the messages addressed to no one user (updates for everyone). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" />
	<xsl:param name="EnvelopeBodyStart" />
	<xsl:param name="EnvelopeBodyEnd" />
	<xsl:template match="/">
		<xsl:value-of select="$EnvelopeBodyStart" disable-output-escaping="yes" />
		<ApplyAML>
			<AML>
				<Item type="Message" action="get" select="title,message,expiration_date">
					<user_id condition="is null" />
				</Item>
			</AML>
		</ApplyAML>
		<xsl:value-of select="$EnvelopeBodyEnd" disable-output-escaping="yes" />
	</xsl:template>
</xsl:stylesheet>
