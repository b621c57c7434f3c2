/*
 * Stores rendered report output in RenderedResultsCache under a hash signature built from a report
 * set's XML and settings, and reads it back. Each record is a BinaryWriter stream laid out in this
 * order: the marker "RPT4", last-updated and last-used times as five ints each, use count,
 * execution time, a CacheRecordOptions block, full name, assembly version, and then the encrypted
 * rendered output with its length. Every reader walks these fields in that exact order, so a
 * change to WriteToCache needs matching changes in CacheMoment, GetFromCache, RefreshCacheItem and
 * GetItem. GetFromCache serves a hit and rewrites the record to count the use. RefreshCacheItem
 * re-renders a stored report XML, while RefreshReportInCache requests the report's viewer page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using AdHoc.Cache.DataCache;
using Teltera.AdHoc.Toolkits;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
	/// <summary>
	/// A field name and value pair, stored in both record layouts as two length-prefixed strings.
	/// </summary>
	public class FilterEntry
	{
		public string Field;
		public string Value;
	}

	/// <summary>
	/// Metadata of one cache record, as returned by GetItem and Items. Its own Write and Read use a
	/// separate layout that keeps full DateTime ticks, unlike the minute-precision times in the
	/// RPT4 record.
	/// </summary>
	public class CacheRecordInfo
	{
		internal CacheRecordInfo(string signature)
		{
			this.Signature = signature;
		}

		/// <summary>
		/// The cache key the record was found under; Refresh re-renders using it.
		/// </summary>
		public readonly string Signature;
		public string FullName;
		public DateTime LastUpdated;
		public DateTime LastUsed;
		public int TimesUsed;
		/// <summary>
		/// RefreshCacheItem measures and stores this in milliseconds.
		/// </summary>
		public int ExecutionTime;
		public string AssemblyVersion;
		public string ReportSetXml;
		public string BrowsedByUserName;
		public string BrowsedByTenantId;
		public FilterEntry[] FilterValues;

		public string Refresh()
		{
			return FusionCache.RefreshCacheItem(this.Signature);
		}

        /// <summary>
        /// Fields are written in the exact order Read consumes them. FilterValues is prefixed by
        /// its count so Read can size the array.
        /// </summary>
        internal void Write(BinaryWriter bw)
        {
            bw.Write(this.Signature);
            bw.Write(this.FullName);
            bw.Write(this.LastUpdated.Ticks);
            bw.Write(this.LastUsed.Ticks);
            bw.Write(this.TimesUsed);
            bw.Write(this.ExecutionTime);
            bw.Write(this.AssemblyVersion);
            bw.Write(this.ReportSetXml);
            bw.Write(this.BrowsedByUserName);
            bw.Write(this.BrowsedByTenantId);
            bw.Write(this.FilterValues.Length);
            foreach (var item in this.FilterValues)
            {
                bw.Write(item.Field);
                bw.Write(item.Value);
            }
        }

        /// <summary>
        /// Mirrors Write field by field; a stream written in any other order gives misaligned
        /// strings or an end-of-stream exception.
        /// </summary>
        public static CacheRecordInfo Read(BinaryReader br)
        {
            var result = new CacheRecordInfo(br.ReadString());
            result.FullName = br.ReadString();
            result.LastUpdated = new DateTime(br.ReadInt64());
            result.LastUsed = new DateTime(br.ReadInt64());
            result.TimesUsed = br.ReadInt32();
            result.ExecutionTime = br.ReadInt32();
            result.AssemblyVersion = br.ReadString();
            result.ReportSetXml = br.ReadString();
            result.BrowsedByUserName = br.ReadString();
            result.BrowsedByTenantId = br.ReadString();
            var count = br.ReadInt32();
            result.FilterValues = new FilterEntry[count];
            for(int i = 0; i < count; i++)
            {
                var entry = new FilterEntry();
                entry.Field = br.ReadString();
                entry.Value = br.ReadString();
                result.FilterValues[i] = entry;
            }

            return result;
        }
    }

    /// <summary>
    /// Per-record options, embedded in the RPT4 record right after the execution time.
    /// </summary>
    internal class CacheRecordOptions
    {
        public bool RegisterDashboardCss;
        public string ReportSetXml = "";
        public string BrowsedByUserName = "";
        public string BrowsedByTenantId = "";
        public FilterEntry[] FilterValues;

        public void Write(BinaryWriter bw)
        {
            bw.Write(this.RegisterDashboardCss);
            bw.Write(this.BrowsedByUserName);
            bw.Write(this.BrowsedByTenantId);
            // BinaryWriter.Write(byte[]) stores raw bytes with no length, so the length is written
            // first. A zero length stands for no XML and is followed by no bytes.
            if (!string.IsNullOrEmpty(this.ReportSetXml))
            {
                var encrypted = CacheCryptography.EncryptUtf8String(this.ReportSetXml);
                bw.Write(encrypted.Length);
                bw.Write(encrypted);
            }
            else
            {
                bw.Write(0);
            }
            bw.Write(this.FilterValues.Length);
            foreach (var item in this.FilterValues)
            {
                bw.Write(item.Field);
                bw.Write(item.Value);
            }
        }

        public static CacheRecordOptions Read(BinaryReader br)
        {
            var result = new CacheRecordOptions();
            result.RegisterDashboardCss = br.ReadBoolean();
            result.BrowsedByUserName = br.ReadString();
            result.BrowsedByTenantId = br.ReadString();

            // Stays empty when the stored length is zero, so a null or empty XML on write comes
            // back as an empty string.
            result.ReportSetXml = "";
            int reportSetLength = br.ReadInt32();
            if(reportSetLength > 0)
            {
                byte[] encrypted = br.ReadBytes(reportSetLength);
                result.ReportSetXml = CacheCryptography.DecryptUtf8String(encrypted);
            }
            int count = br.ReadInt32();
            result.FilterValues = new FilterEntry[count];
            for(int i = 0; i < count; i++)
            {
                var entry = new FilterEntry();
                entry.Field = br.ReadString();
                entry.Value = br.ReadString();
                result.FilterValues[i] = entry;
            }
            return result;
        }
    }

    static public class FusionCache
    {
        /// <summary>
        /// Assembly version written into every record; CacheMoment and GetFromCache treat a record
        /// carrying any other version as absent.
        /// </summary>
        static private readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		/// <summary>
		/// Builds a path under the DataCache3 temporary folder and creates the folder on first use.
		/// The signature is resolved with GetFullPath, and the result must still start with that
		/// folder; a signature such as ..\x, or a rooted path, resolves elsewhere and yields null.
		/// </summary>
		internal static string CachedReportFileName(string reportSignature)
		{
			string baseDir = Path.Combine(Utility.WebSiteTemporaryFolder(false), "DataCache3");
			if(!Directory.Exists(baseDir))
			{
				Directory.CreateDirectory(baseDir);
			}
			string fileName = Path.GetFullPath(Path.Combine(baseDir, reportSignature));
			if (!fileName.StartsWith(baseDir, StringComparison.InvariantCultureIgnoreCase))
			{
				return null;
			}
			return fileName;
		}

		/// <summary>Appends the SQL overrides of every report filter, and the XML of the hidden ones.</summary>
		private static void AppendReportFilters(ReportSet rs, StringBuilder signatureSourceBuilder)
		{
			foreach (Report report in rs.Reports.All)
			{
				foreach (Filter reportFilter in report.Filters)
				{
                    signatureSourceBuilder.Append("*1rso#" + reportFilter.SqlOverride);
                    signatureSourceBuilder.Append("*1rsoc#" + reportFilter.CalcSqlOverride);
                    if (reportFilter.Hidden)
					{
						signatureSourceBuilder.Append("*1**" + reportFilter.WriteXml(false));
					}
				}
            }
		}

		/// <summary>
		/// Hashes everything that affects rendered output into two signatures that share one source
		/// string and differ only in the key after "*7**". The tagged prefixes ("*0rso#", "*5**"
		/// and so on) separate the parts. Any change to their text or order changes every
		/// signature, so existing entries stop matching.
		/// </summary>
		internal static void ReportSetSignature(ReportSet rs, string htmlCacheKey, string paginationKey, out string htmlCacheSignature, out string paginationSignature)
		{
			StringBuilder signatureSourceBuilder = new StringBuilder();

			var time1 = rs.MinDate;
			var time2 = rs.MaxDate;
			var time3 = rs.DateModified;

			// Dates and report positions are pinned to fixed values while the XML is written, so
			// they do not alter the signature; the originals are restored afterwards.
			rs.MinDate = new DateTime(2000, 1, 1);
			rs.MaxDate = new DateTime(2000, 1, 1);
			rs.DateModified = new DateTime(2000, 1, 1);

			Dictionary<string, Position> oldPositions = new Dictionary<string, Position>();
			foreach (string reportKey in rs.Reports)
			{
				oldPositions.Add(reportKey, rs.Reports[reportKey].Position);
				rs.Reports[reportKey].Position = new Position();
			}

			string readXml = rs.WriteXmlWithoutAnyChanges(false, true, false);

			// Removes each span from one "__SSASUID__" marker to the next, markers included (11 is
			// the marker length). For example, a__SSASUID__x__SSASUID__b becomes ab; an unpaired
			// last marker stays in place.
			int ind1 = readXml.IndexOf("__SSASUID__");
			int ind2 = -1;
			if (ind1 >= 0)
			{
				ind2 = readXml.IndexOf("__SSASUID__", ind1 + 1);
			}
			while (ind2 >= 0)
			{
				readXml = readXml.Substring(0, ind1) + readXml.Substring(ind2 + 11);

				ind1 = readXml.IndexOf("__SSASUID__");
				if (ind1 >= 0)
				{
					ind2 = readXml.IndexOf("__SSASUID__", ind1 + 1);
				}
				else
				{
					ind2 = -1;
				}
			}

			signatureSourceBuilder.Append(readXml);
			rs.MinDate = time1;
			rs.MaxDate = time2;
			rs.DateModified = time3;

			foreach (string reportKey in rs.Reports)
			{
				Position pos;
				if (oldPositions.TryGetValue(reportKey, out pos))
				{
					rs.Reports[reportKey].Position = pos;
				}
			}

			// Report filters are appended once per report-set filter, so with three set filters
			// each report filter appears three times in the source.
			bool hasReportSetFilters = false;
			foreach (Filter filter in rs.Filters)
			{
				hasReportSetFilters = true;
                signatureSourceBuilder.Append("*0rso#" + filter.SqlOverride);
                signatureSourceBuilder.Append("*0rsoc#" + filter.CalcSqlOverride);
                if (filter.Hidden)
				{
					signatureSourceBuilder.Append("*0**" + filter.WriteXml(false));
				}
				AppendReportFilters(rs, signatureSourceBuilder);
			}

			// Without report-set filters the loop above appends no report filters, so they are
			// appended here once.
			if (!hasReportSetFilters)
			{
				AppendReportFilters(rs, signatureSourceBuilder);
			}

			// Reports whose Fields is null add nothing here.
			foreach (Report report in rs.Reports.All.Where(r => r.Fields != null))
			{
				foreach (Field field in report.Fields)
				{
                    signatureSourceBuilder.Append("*fso#" + field.SqlOverride);
                    signatureSourceBuilder.Append("*fgso#" + field.GroupBySqlOverride);
                    signatureSourceBuilder.Append("*foso#" + field.OrderBySqlOverride);
				}
			}

			//hidden filters

			foreach (string key in AdHocSettings.HiddenFilters.Keys)
			{
				// An array value adds one "*3**" part per element; any other value adds a single
				// "*4**" part, and a null adds only the tag.
				signatureSourceBuilder.Append("*2**" + key);
				object value = AdHocSettings.HiddenFilters[key];
				if (value is Array)
				{
					foreach (object valueItem in (Array)value)
					{
						signatureSourceBuilder.Append("*3**" + (valueItem == null ? null : valueItem.ToString()));
					}
				}
				else
				{
					signatureSourceBuilder.Append("*4**" + (value == null ? null : value.ToString()));
				}
			}


			string htmlSource = rs.TemplateHtml;
			if (string.IsNullOrEmpty(htmlSource))
			{
				htmlSource = "";
			}
			// The template is hashed rather than appended whole; a null or empty template hashes
			// as the empty string.
			signatureSourceBuilder.Append("*5**" + HashingToolkit.GetLiteralHash(htmlSource));


			// The culture code is part of the source, so each culture gets its own signature.
			signatureSourceBuilder.Append("*6**" + AdHocSettings.CurrentCultureCode);

			string signatureSource = signatureSourceBuilder.ToString();
			htmlCacheSignature = HashingToolkit.GetLiteralHash(signatureSource + "*7**" + htmlCacheKey);
			paginationSignature = HashingToolkit.GetLiteralHash(signatureSource + "*7**" + paginationKey);
		}

		/// <summary>
		/// Returns the last-updated time of a current-version RPT4 record, or null when the entry
		/// is missing or has another marker or version. The other fields are skipped only to reach
		/// the version; read errors are logged, not thrown.
		/// </summary>
		internal static DateTime? CacheMoment(string signature)
		{
			DateTime? result = null;

			try
			{
				using(var stream = DataCacheHelpers.GetNullableMemoryStream(AdHocContext.Caches.RenderedResultsCache.Get(signature)))
				{
					if(stream == null)
					{
						return null;
					}
					using (BinaryReader br = new BinaryReader(stream))
					{
						if (br.ReadString() == "RPT4")
						{
							int year = br.ReadInt32();
							int month = br.ReadInt32();
							int day = br.ReadInt32();
							int hour = br.ReadInt32();
							int minute = br.ReadInt32();
							result = new DateTime(year, month, day, hour, minute, 0);
							// Skips the five last-used ints, then the use count and execution
							// time.
							for (int i = 0; i < 5; i++)
							{
								br.ReadUInt32();
							}
							br.ReadInt32();
							br.ReadInt32();
							var cacheOptions = CacheRecordOptions.Read(br);
							// Full name, skipped.
							br.ReadString();
							string assemblyVersion = br.ReadString();
							if (version != assemblyVersion)
							{
								return null;
							}
						}
					}
				}


			}
			catch (Exception ex)
			{
				Log.WriteError("Error reading CacheMoment.", ex);
			}

			return result;
		}

		/// <summary>
		/// New records start with both times set to now and zero uses.
		/// </summary>
		internal static void WriteToCache(string signature, string reportSet, CacheRecordOptions cacheOptions, int executionTime, string fullName)
		{
			WriteToCache(signature, reportSet, cacheOptions, executionTime, fullName, DateTime.Now, DateTime.Now, 0);
		}

		/// <summary>
		/// The rendered output is encrypted and length-prefixed as the last field, so readers that
		/// stop earlier never decrypt it.
		/// </summary>
		internal static void WriteToCache(string signature, string reportSet, CacheRecordOptions cacheOptions, int executionTime, string fullName, DateTime lastUpdated, DateTime lastUsed, int timesUsed)
		{
			using(MemoryStream ms = new MemoryStream())
			{
				try
				{
					using (BinaryWriter bw = new BinaryWriter(ms))
					{
						bw.Write("RPT4");

						// Only year to minute is stored, so seconds are lost: an entry written at
						// 10:00:59 reads back as 10:00.
						bw.Write(lastUpdated.Year);
						bw.Write(lastUpdated.Month);
						bw.Write(lastUpdated.Day);
						bw.Write(lastUpdated.Hour);
						bw.Write(lastUpdated.Minute);
                        bw.Write(lastUsed.Year);
                        bw.Write(lastUsed.Month);
                        bw.Write(lastUsed.Day);
                        bw.Write(lastUsed.Hour);
                        bw.Write(lastUsed.Minute);

                        bw.Write(timesUsed);
                        bw.Write(executionTime);

                        cacheOptions.Write(bw);

						bw.Write(fullName);
						bw.Write(version);
						var reportSetEncrypted = CacheCryptography.EncryptUtf8String(reportSet);
						bw.Write(reportSetEncrypted.Length);
						bw.Write(reportSetEncrypted);
					}
				}
				catch (Exception ex)
				{
					Log.WriteError("Error serializing html cache.", ex);
				}

				// MemoryStream.ToArray still works after the BinaryWriter has closed the stream.
				AdHocContext.Caches.RenderedResultsCache.Set(signature, ms.ToArray());
			}
		}

		/// <summary>
		/// Regex.Replace serves here only to visit every img tag; its output is discarded. For each
		/// src containing fid=, everything after it is taken as the id, so src="img.aspx?fid=abc"
		/// checks abc. The result is false if ImageContentStorage lacks any such id.
		/// </summary>
		private static bool AllImagesPresent(string html)
		{
			bool allImagesPresent = true;
			StringToolkit.GetRegex("(?s)(<img.*?src=['\"])(.*?)(['\"].*?>)", RegexOptions.IgnoreCase | RegexOptions.Multiline, false)
				.Replace(html, (match) =>
				{
					string imgPath = match.Groups[2].Value;
					int indexOfFid = imgPath.IndexOf("fid=");
					if (indexOfFid >= 0)
					{
						var fid = imgPath.Substring(indexOfFid + 4);
						if (!String.IsNullOrEmpty(fid))
						{
							if (!ImageContentStorage.ContainsContent(fid))
							{
								allImagesPresent = false;
							}
						}
					}
					return imgPath;
				});
			return allImagesPresent;
		}

		/// <summary>
		/// Returns the decrypted rendered output for key, or null when the entry is missing, not
		/// RPT4, expired, from another assembly version, unreadable, or references images no longer
		/// in storage. cacheOptions is null whenever the result is null.
		/// </summary>
		static internal string GetFromCache(string key, bool export, out CacheRecordOptions cacheOptions)
		{
			using(var stream = DataCacheHelpers.GetNullableMemoryStream(AdHocContext.Caches.RenderedResultsCache.Get(key)))
			{
				if(stream == null)
				{
					cacheOptions = null;
					return null;
				}
				try
				{
					using (BinaryReader br = new BinaryReader(stream))
					{
						if (br.ReadString() != "RPT4")
						{
							// this structure is outdated.
							cacheOptions = null;
							return null;
						}
						int year = br.ReadInt32();
						int month = br.ReadInt32();
						int day = br.ReadInt32();
						int hour = br.ReadInt32();
						int minute = br.ReadInt32();
						DateTime cachedTime = new DateTime(year, month, day, hour, minute, 0);
						// Expiry is measured from the stored last-updated time: with
						// DataCacheInterval 60, an entry from 10:00 read at 11:00 is 60 minutes
						// old and counts as expired.
						if (DateTime.Now.Subtract(cachedTime).TotalMinutes >= AdHocSettings.DataCacheInterval)
						{
							//expired anyway.
							cacheOptions = null;
							return null;
						}

						// The five last-used ints are skipped; they are replaced when the record
						// is rewritten below.
						br.ReadInt32();
						br.ReadInt32();
						br.ReadInt32();
						br.ReadInt32();
						br.ReadInt32();

						int timesUsed = br.ReadInt32();
						int executionTime = br.ReadInt32();
						cacheOptions = CacheRecordOptions.Read(br);
						string fullName = br.ReadString();
						if (br.ReadString() != version)
						{
							cacheOptions = null;
							return null;
						}

						int reportSetEncryptedLength = br.ReadInt32();
						string result = CacheCryptography.DecryptUtf8String(br.ReadBytes(reportSetEncryptedLength));
						// The hit rewrites the record with the same last-updated time, now as last
						// used, and one more use, so serving an entry does not extend its expiry.
						// This happens before the image check, so the rewrite stays even when that
						// check fails.
						WriteToCache(key, result, cacheOptions, executionTime, fullName, cachedTime, DateTime.Now, timesUsed + 1);
						if (!export)
						{
							// Stores the fromCache flag and a formatted cacheMoment text, falling
							// back to AdHocContext.Storage when StaticSharedStorage does not
							// accept the value.
							if (!StaticSharedStorage.TrySetEntity("fromCache", true))
							{
								AdHocContext.Storage["fromCache"] = true;
							}
							string message = cachedTime.ToString("dddd, MMMM dd, yyyy", AdHocSettings.Culture) + " " + cachedTime.ToString("h:mm tt", AdHocSettings.Culture);
							if (!StaticSharedStorage.TrySetEntity("cacheMoment", message))
							{
								AdHocContext.Storage["cacheMoment"] = message;
							}
						}

						// A missing image makes the record unusable: the exception is caught below
						// and logged, and null is returned.
						if(!AllImagesPresent(result))
						{
							throw new Exception("Cache record integrity broken");
						}
						return result;
					}
				}
				catch (Exception ex)
				{
					Log.WriteError("Error getting html cache item.", ex);
				}
			}
			cacheOptions = null;
			return null;
		}


        /// <summary>
        /// Clean up cache
        /// </summary>
        static public void CleanUpCache()
		{
			// Drops every rendered result at once.
			AdHocContext.Caches.RenderedResultsCache.Invalidate();
		}

		/// <summary>
		/// Re-renders the report XML kept in a record's options and overwrites the record under the
		/// same signature. Returns a message for the first problem found before rendering, or an
		/// empty string otherwise.
		/// </summary>
		internal static string RefreshCacheItem(string signature)
		{
			ReportSet rs = new ReportSet();
		    CacheRecordOptions cacheOptions = null;
		    string fullReportName = "";
		    DateTime cachedTime = DateTime.Now;
		    int timesUsed = 0;

			// Load reportset.
			using(var stream = DataCacheHelpers.GetNullableMemoryStream(AdHocContext.Caches.RenderedResultsCache.Get(signature)))
			{
				if(stream == null)
				{
					return "Could not find record in cache";
				}
				try
				{
					using (BinaryReader br = new BinaryReader(stream))
					{
						if (br.ReadString() != "RPT4")
						{
							return "Could not find record in cache";
						}
						// Skips the last-updated ints; cachedTime below comes from the last-used
						// ints and is written back as last used.
						for (int i = 0; i < 5; i++)
						{
							br.ReadInt32();
						}

						{
							int year = br.ReadInt32();
							int month = br.ReadInt32();
							int day = br.ReadInt32();
							int hour = br.ReadInt32();
							int minute = br.ReadInt32();
							cachedTime = new DateTime(year, month, day, hour, minute, 0);
						}
						timesUsed = br.ReadInt32();
						br.ReadInt32();
						cacheOptions = CacheRecordOptions.Read(br);
						// Only records whose options carry ReportSetXml can be refreshed.
						if (string.IsNullOrEmpty(cacheOptions.ReportSetXml))
						{
							return "Could not find report body inside cache record";
						}
						rs.ReadXml(cacheOptions.ReportSetXml);
						fullReportName = br.ReadString();

						if (String.IsNullOrEmpty(fullReportName))
						{
							return "Report full name is unknown";
						}
					}

				}
				catch (Exception ex)
				{
					Log.WriteError(String.Format("Error reading html cache. Signature: {0}", signature), ex);
					rs = null;
				}
			}
			// Replace html cache.
			if (rs == null)
			{
				return "Could not instantiate ReportSet object from record cache";
			}


			try
			{
				HtmlReportRenderer renderer = new HtmlReportRenderer();
				renderer.Options = ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Html | ReportOutputOptions.EmbeddedReports;

				// The loaded set is made current for the render, and the previous one is put back
				// afterwards.
				var oldReportSet = AdHocContext.CurrentReportSet;
				AdHocContext.CurrentReportSet = rs;
				var startTime = DateTime.Now;
				string temp = renderer.GetDataForCache();
				// Elapsed rendering time in milliseconds, rounded.
				var executionTime = (int)Math.Round(DateTime.Now.Subtract(startTime).TotalMilliseconds);
				AdHocContext.CurrentReportSet = oldReportSet;
				if (String.IsNullOrEmpty(temp))
				{
					return "Failed to render report";
				}
                // Last updated becomes now, while the previous last-used time and use count are
                // kept.
                WriteToCache(signature, temp, cacheOptions, executionTime, fullReportName, DateTime.Now, cachedTime, timesUsed);
			}
			catch
			{
			}

			return "";
		}

        /// <summary>
        /// Reads the metadata of any RPT4 record without checking version or expiry and without
        /// decrypting the rendered output. Returns null for a missing, non-RPT4 or unreadable
        /// entry.
        /// </summary>
        static internal CacheRecordInfo GetItem(string signature)
        {
            using (var stream = DataCacheHelpers.GetNullableMemoryStream(AdHocContext.Caches.RenderedResultsCache.Get(signature)))
            {
                if (stream == null)
                {
                    return null;
                }
                try
                {
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        if (br.ReadString() != "RPT4")
                        {
                            return null;
                        }
                        CacheRecordInfo cachedInfo = new CacheRecordInfo(signature);
                        int year = br.ReadInt32();
                        int month = br.ReadInt32();
                        int day = br.ReadInt32();
                        int hour = br.ReadInt32();
                        int minute = br.ReadInt32();
                        cachedInfo.LastUpdated = new DateTime(year, month, day, hour, minute, 0);

                        year = br.ReadInt32();
                        month = br.ReadInt32();
                        day = br.ReadInt32();
                        hour = br.ReadInt32();
                        minute = br.ReadInt32();
                        cachedInfo.LastUsed = new DateTime(year, month, day, hour, minute, 0);


                        cachedInfo.TimesUsed = br.ReadInt32();
                        cachedInfo.ExecutionTime = br.ReadInt32();
                        var cacheOptions = CacheRecordOptions.Read(br);
                        cachedInfo.ReportSetXml = cacheOptions.ReportSetXml;
                        cachedInfo.BrowsedByUserName = cacheOptions.BrowsedByUserName;
                        cachedInfo.BrowsedByTenantId = cacheOptions.BrowsedByTenantId;
                        cachedInfo.FullName = br.ReadString();
                        cachedInfo.FilterValues = cacheOptions.FilterValues;
                        cachedInfo.AssemblyVersion = br.ReadString();
                        return cachedInfo;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError(String.Format("Error reading html cache. Signature: {0}", signature), ex);
                }
            }

            return null;
		}

		/// <summary>
		/// Builds a new array on every get by reading each key; entries that GetItem cannot read
		/// are left out.
		/// </summary>
		static public CacheRecordInfo[] Items
		{
			get
			{
				List<CacheRecordInfo> result = new List<CacheRecordInfo>();

				foreach (string signature in AdHocContext.Caches.RenderedResultsCache.AllKeys())
				{
					var cacheItem = GetItem(signature);
					if (cacheItem != null)
					{
						result.Add(cacheItem);
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Loads a report by name and requests its viewer page. With ignoreExpiration set, only
		/// reports already cached are requested, and their entry is removed first. With it unset,
		/// the request is made only when the entry is missing or older than DataCacheInterval
		/// minutes. dashboardOnly limits this to DashboardDesigner sets.
		/// </summary>
		internal static void RefreshReportInCache(string fullName, bool ignoreExpiration, bool dashboardOnly)
		{
			if (String.IsNullOrEmpty(fullName))
			{
				return;
			}

			ReportSet rs = null;
			try
			{
				rs = AdHocSettings.AdHocConfig.LoadReportSetInternal(new ReportInfo(fullName));
			}
			catch
			{
			}
			if (rs == null)
			{
				return;
			}

			if (dashboardOnly && rs.ReportSetType != ReportSetType.DashboardDesigner)
			{
				return;
			}

			// Stops when AllFiltersUndefined holds for the set's filters or for the filters of any
			// single report.
			if (FiltersToolkit.AllFiltersUndefined(rs.Filters))
			{
				return;
			}
			foreach (var report in rs.Reports.All)
			{
				if (FiltersToolkit.AllFiltersUndefined(report.Filters))
				{
					return;
				}
			}

			Uri reportUri = new Uri(AdHocSettings.ReportViewerWithDelimiterFull + AdHocSettings.ReportNameParameterName + Utility.ReportNameToWebName(fullName));

			string cacheKey;
			string paginationKey;
			// The "######" placeholder is passed for both keys, so cacheKey is the signature
			// computed for that key.
			ReportSetSignature(rs, "######", "######", out cacheKey, out paginationKey);

			DateTime? cacheMoment = CacheMoment(cacheKey);

			if (!ignoreExpiration)
			{
				if (cacheMoment.HasValue)
				{
					if (DateTime.Now.Subtract(cacheMoment.Value).TotalMinutes < AdHocSettings.DataCacheInterval)
					{
						return;
					}
				}
			}

			// With ignoreExpiration, a report with no existing entry is skipped, so only reports
			// cached before are requested again.
			if (ignoreExpiration)
			{
				if (cacheMoment.HasValue)
				{
					AdHocContext.Caches.RenderedResultsCache.Remove(cacheKey);
				}
				else
				{
					return;
				}
			}
			using(WebClientWithCookie wc = new WebClientWithCookie())
			{
				wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
				using (var stream = wc.OpenRead(reportUri))
				{
					using (var sr = new StreamReader(stream))
					{
						// The response is read to its end and discarded; this method never writes
						// to the cache itself.
						sr.ReadToEnd();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Requests each listed report whose entry is missing or expired.
		/// </summary>
		public static void CacheAllReports()
		{
			foreach (ReportInfo reportInfo in AdHocSettings.AdHocConfig.FilteredListReports())
			{
				RefreshReportInCache(reportInfo.FullName, false, false);
			}
		}

		/// <summary>
		/// Requests again each listed report that already has an entry, ignoring its age.
		/// </summary>
		public static void RefreshAllCachedReports()
		{
			foreach (ReportInfo reportInfo in AdHocSettings.AdHocConfig.FilteredListReports())
			{
				RefreshReportInCache(reportInfo.FullName, true, false);
			}
		}

		/// <summary>
		/// Like CacheAllReports, limited to DashboardDesigner report sets.
		/// </summary>
		public static void CacheAllDashboards()
		{
			foreach (ReportInfo reportInfo in AdHocSettings.AdHocConfig.FilteredListReports())
			{
				RefreshReportInCache(reportInfo.FullName, false, true);
			}
		}

		/// <summary>
		/// Like RefreshAllCachedReports, limited to DashboardDesigner report sets.
		/// </summary>
		public static void RefreshAllCachedDashboards()
		{
			foreach (ReportInfo reportInfo in AdHocSettings.AdHocConfig.FilteredListReports())
			{
				RefreshReportInCache(reportInfo.FullName, true, true);
			}
		}
    }
}
