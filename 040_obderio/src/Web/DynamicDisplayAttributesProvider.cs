/*
 * Serves one stylesheet that has no file on disk, generating it from the current display scheme
 * each time it is requested. Every other request goes to the provider passed to the constructor.
 * FileExists and GetFile recognize the stylesheet by its app-relative path. GetCacheDependency
 * drops it from the dependency list, so the next provider is never asked to watch a file that does
 * not exist, and the remaining overrides pass straight through.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Caching;
using System.Web.Hosting;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.Web
{
	public class DynamicDisplayAttributesProvider : VirtualPathProvider
	{
		/// <summary>
		/// Contains final file name portion of virtual path
		/// </summary>
		public const string DynamicDisplayAttributesFile = "Content/Session/Controls/DynamicDisplayAttributes.css";

		/// <summary>
		/// Virtual (relative/Web) path
		/// </summary>
		public const string DynamicDisplayAttributesPath = "~/" + DynamicDisplayAttributesFile;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="virtualPathProvider">The next VirtualPathProvider in chain</param>
		public DynamicDisplayAttributesProvider(VirtualPathProvider virtualPathProvider)
		{
			// Every delegating override calls this provider, so a null value makes those calls
			// throw.
			VirtualPathProvider = virtualPathProvider;
		}

		/// <summary>
		/// Virtual Path Provider for chaining
		/// </summary>
		protected VirtualPathProvider VirtualPathProvider
		{
			get;
			set;
		}

		public override string CombineVirtualPaths(string basePath, string relativePath)
		{
			return VirtualPathProvider.CombineVirtualPaths(basePath, relativePath);
		}

		public override bool DirectoryExists(string virtualDir)
		{
			return VirtualPathProvider.DirectoryExists(virtualDir);
		}

		public override bool FileExists(string virtualPath)
		{
			// The stylesheet has no file on disk, so it is reported as existing here; otherwise
			// requests for it would fail. The path comes app-relative ("~/...") or absolute ("/...").
			if (System.Web.VirtualPathUtility.ToAppRelative(virtualPath).Equals(DynamicDisplayAttributesPath))
			{
				return true;
			}

			return VirtualPathProvider.FileExists(virtualPath);
		}

		public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
		{
			var dependenciesList = virtualPathDependencies.Cast<string>().ToList();
			// Matched by suffix with ordinal comparison, so both the app-relative form and an
			// absolute path ending in the same file portion are removed.
			dependenciesList.RemoveAll(x => x.EndsWith(DynamicDisplayAttributesFile, StringComparison.Ordinal));

			return VirtualPathProvider.GetCacheDependency(virtualPath, dependenciesList, utcStart);
		}

		public override string GetCacheKey(string virtualPath)
		{
			return VirtualPathProvider.GetCacheKey(virtualPath);
		}

		public override VirtualDirectory GetDirectory(string virtualDir)
		{
			return VirtualPathProvider.GetDirectory(virtualDir);
		}

		public override VirtualFile GetFile(string virtualPath)
		{
			// ToAppRelative turns an absolute path such as "/app/Content/..." into
			// "~/Content/...", so both forms match the constant.
			if (System.Web.VirtualPathUtility.ToAppRelative(virtualPath).Equals(DynamicDisplayAttributesPath))
			{
				var memoryStream = new MemoryStream();
				var streamWriter = new StreamWriter(memoryStream);

				DisplayAttributeExtensions.WriteCss(ConfigurationProvider.Settings.Display.CurrentDisplayScheme, streamWriter);
				// Pushes the writer's buffered text into the memory stream before it is rewound.
				streamWriter.Flush();

				// Rewinds the stream so readers start at the beginning of the generated CSS.
				memoryStream.Position = 0;

				return new CustomVirtualFile(virtualPath, memoryStream);
			}

			return VirtualPathProvider.GetFile(virtualPath);
		}

		public override string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
		{
			return VirtualPathProvider.GetFileHash(virtualPath, virtualPathDependencies);
		}

		public override object InitializeLifetimeService()
		{
			return VirtualPathProvider.InitializeLifetimeService();
		}
	}

	public class CustomVirtualFile : VirtualFile
	{
		public CustomVirtualFile(string virtualPath, Stream stream)
			: base(virtualPath)
		{
			Stream = stream;
		}

		public Stream Stream
		{
			get;
			private set;
		}

		/// <summary>
		/// Each call returns the same stream instance, so its read position is shared by every
		/// caller.
		/// </summary>
		public override Stream Open()
		{
			return this.Stream;
		}
	}
}
