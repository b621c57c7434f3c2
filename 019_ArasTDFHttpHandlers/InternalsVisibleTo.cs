using System.Runtime.CompilerServices;

// The publishing converters build their XmlSchemaValidatorHelper with the internal (XmlSchema, XmlSchema) constructor.
[assembly: InternalsVisibleTo("Aras.Publishing")]
