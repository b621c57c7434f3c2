using System;
using System.IO;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using Xunit;

namespace Server.Tests
{
	/// <summary>A server method for the dispatch test: answers with the name of the part it is asked for, read through the IOM.</summary>
	internal sealed class PartNameMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new PartNameMethod(helper.CCO);
		}

		private sealed class PartNameMethod : IInternalMethod
		{
			private readonly ICallContextInternal _context;

			public PartNameMethod(ICallContextInternal context)
			{
				_context = context;
			}

			public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
			{
				var request = Soap.GetNotNullRequestItem(inDom, _context.ErrorLookup);
				var part = IomFactory.CreateInnovator(_context.IOMConnection).getItemById("Part", request.SelectSingleNode("part_id").InnerText);
				outDom.SelectSingleNode("/*/*/*").InnerText = part.getProperty("name");
			}
		}
	}

	/// <summary>The core stand-in in this process, on the /Server config and data file, with one test method registered.</summary>
	public class CoreInProcessTests
	{
		private static readonly InnovatorStore Store = OpenStore();

		private static InnovatorStore OpenStore()
		{
			var folder = Path.Combine(Path.GetTempPath(), "plm-core-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "App_Data"));
			var web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../web/Server");
			File.Copy(Path.Combine(web, "InnovatorServerConfig.xml"), Path.Combine(folder, "InnovatorServerConfig.xml"));
			File.Copy(Path.Combine(web, "App_Data/InnovatorSeed.xml"), Path.Combine(folder, "App_Data/InnovatorSeed.xml"));
			File.WriteAllText(Path.Combine(folder, "ServerMethods.xml"),
				"<methods><method name='PartName' type='" + typeof(PartNameMethodFactory).AssemblyQualifiedName + "'/></methods>");
			Environment.SetEnvironmentVariable("PLM_SERVER_CONFIG_DIR", folder);
			return InnovatorStore.Get("InnovatorSolutions");
		}

		private static XmlDocument Request(string aml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(aml);
			return doc;
		}

		[Fact]
		public void QueryBuiltAndExecutedHandlers_ChangeTheResult()
		{
			var get = new GetItemInternal(Store, new ErrorLookup());
			Assert.Equal(3, get.GetItem(Request("<Item type='Part' action='get'/>")).SelectNodes("//Result/Item").Count);

			int rowsSeen = -1;
			get.QueryBuilt += (sender, e) =>
			{
				var name = e.QueryDataInfo.DbCommandParameters.NextName();
				e.QueryDataInfo.DbCommandParameters.Add(name, InnovatorDataType.String, "Released");
				e.QueryDataInfo.WhereConditions.Add("[" + e.QueryDataInfo.TableAlias + "].[state] = " + name);
			};
			get.QueryExecuted += (sender, e) => rowsSeen = e.ResultSet.RowsNumber;
			var result = get.GetItem(Request("<Item type='Part' action='get'/>"));
			Assert.Equal(1, rowsSeen);
			Assert.Equal("P-1000", result.SelectSingleNode("//Result/Item/item_number").InnerText);
		}

		[Fact]
		public void ApplyMethod_RunsTheRegisteredFactoryWithACallContext()
		{
			var context = new CallContextInternal((IInnovatorContext)null);
			context.SetUser(Store, "30B991F927274FA3829655F50C99472E");
			var innovator = IomFactory.CreateInnovator(context.IOMConnection);
			var result = innovator.applyMethod("PartName", "<part_id>A1000000000000000000000000000002</part_id>");
			Assert.False(result.isError(), result.getErrorString());
			Assert.Equal("Wheel", result.getResult());
			Assert.True(innovator.applyMethod("NoSuchMethod", "").isError());
		}
	}
}
