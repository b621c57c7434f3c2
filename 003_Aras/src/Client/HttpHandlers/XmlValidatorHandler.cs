/*
 * Checks XML posted to the handler against schemas carried in the same request body and answers
 * with an XML verdict. ProcessRequest reads the body and gives it to the nested XmlValidator. Its
 * constructor adds each schema element's text to a schema set under that element's namespace
 * attribute, and keeps the targetXml text as the document to check. Validate then loads that text
 * with the schemas attached and collects errors through a callback, and ShapeResponseXml turns the
 * outcome into a Result element.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using Aras.Net;

namespace Aras.Client.HttpHandlers
{
  public class XmlValidatorHandler : IHttpHandler
  {
    #region XmlValidator

    private class XmlValidator
    {
      private string _xml;
      private XmlSchemaSet _shemaSet = new XmlSchemaSet();
      private bool _isValid = true;
      private string _errorMessage;
      internal string ErrorMessage
      {
        get
        {
          return _errorMessage;
        }
      }

      /// <summary>
      /// If the request body is not well-formed XML, the XmlException is caught here and stored, so
      /// Validate later returns false without loading anything.
      /// </summary>
      internal XmlValidator(string xml)
      {
        try
        {
          XmlDocument dom = XmlHelper.CreateXmlDocument();
          XmlHelper.LoadXml(dom, xml);
          Initialize(dom);
        }
        catch (XmlException exception)
        {
          _isValid = false;
          _errorMessage = exception.Message;
        }
      }

      private void Initialize(XmlDocument dom)
      {
        XmlNodeList schemas = dom.SelectNodes("//schema");

        for (int i = 0; i < schemas.Count; i++)
        {
          var element = (XmlElement)schemas.Item(i);
          // The first child of each schema element is cast to a CDATA section, and its text is
          // read as the schema source.
          using (var sr = new StringReader(((XmlCDataSection)element.FirstChild).InnerText))
          {
            _shemaSet.Add(element.GetAttribute("namespace"), XmlReader.Create(sr));
          }
        }

        var xmlNode = (XmlElement)dom.SelectSingleNode("//targetXml");
        _xml = ((XmlCDataSection)xmlNode.FirstChild).InnerText;
      }

      /// <summary>
      /// A failure already recorded by the constructor is returned first, and parse errors in the
      /// target text are reported the same way.
      /// </summary>
      internal bool Validate()
      {
        if (!_isValid)
        {
          return _isValid;
        }

        XmlDocument xmlDoc = XmlHelper.CreateXmlDocument();
        xmlDoc.Schemas = _shemaSet;
        try
        {
          XmlHelper.LoadXml(xmlDoc, _xml);
        }
        catch (XmlException exception)
        {
          _isValid = false;
          _errorMessage = exception.Message;
          return _isValid;
        }

        var eventHandler = new ValidationEventHandler(ValidationEventHandler);
        xmlDoc.Validate(eventHandler);

        return _isValid;
      }

      /// <summary>
      /// Each call overwrites the message, so only the last issue reported reaches the response.
      /// </summary>
      private void ValidationEventHandler(object sender, ValidationEventArgs e)
      {
        _isValid = false;
        _errorMessage = e.Message;
      }
    }

    #endregion

    /// <summary>
    /// Every request builds its own validator, so the handler instance keeps no per-request state
    /// between requests.
    /// </summary>
    public bool IsReusable
    {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      var stream = new StreamReader(context.Request.InputStream);
      string strXml = stream.ReadToEnd();

      XmlValidator xmlValidator = new XmlValidator(strXml);

      bool isValid = xmlValidator.Validate();

      HttpResponse response = context.Response;
      response.ContentType = "text/xml";
      response.Charset = "UTF-8";
      response.ContentEncoding = Encoding.UTF8;

      response.Write(ShapeResponseXml(isValid, xmlValidator.ErrorMessage));
    }

    /// <summary>
    /// With isValid false and message "X", the output is
    /// &lt;Result&gt;&lt;isvalid&gt;false&lt;/isvalid&gt;&lt;errorMessage&gt;X&lt;/errorMessage&gt;&lt;/Result&gt;;
    /// when valid, only isvalid is present, holding "true".
    /// </summary>
    private static string ShapeResponseXml(bool isValid, string errorMessage)
    {
      XmlDocument dom = XmlHelper.CreateXmlDocument();
      XmlElement xmlResult = dom.CreateElement("Result");

      XmlElement element = (XmlElement)xmlResult.AppendChild(dom.CreateElement("isvalid"));

      if (!isValid)
      {
        ((XmlElement)xmlResult.AppendChild(dom.CreateElement("errorMessage"))).InnerText = errorMessage;
        element.InnerText = "false";
      }
      else
      {
        element.InnerText = "true";
      }

      dom.AppendChild(xmlResult);

      return dom.InnerXml;
    }
  }
}
