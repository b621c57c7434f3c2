<?xml version="1.0" encoding="utf-8"?>
<!-- The notification query (ApplyAML): the current user's messages that have not expired at the client's date and time. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes" />
	<xsl:param name="CurrentUserID" />
	<xsl:param name="DateTime" />
	<xsl:param name="EnvelopeBodyStart" />
	<xsl:param name="EnvelopeBodyEnd" />
	<xsl:template match="/">
		<xsl:value-of select="$EnvelopeBodyStart" disable-output-escaping="yes" />
		<ApplyAML>
			<AML>
				<Item type="Message" action="get" select="title,message,expiration_date">
					<user_id><xsl:value-of select="$CurrentUserID" /></user_id>
					<expiration_date condition="gt"><xsl:value-of select="$DateTime" /></expiration_date>
				</Item>
			</AML>
		</ApplyAML>
		<xsl:value-of select="$EnvelopeBodyEnd" disable-output-escaping="yes" />
	</xsl:template>
</xsl:stylesheet>
