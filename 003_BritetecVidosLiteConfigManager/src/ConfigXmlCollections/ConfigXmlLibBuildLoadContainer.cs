/*
 * Keeps in one mutable object everything needed to produce and then use a generated configuration
 * library: the source builder, the compile results, the output folder and file name, and the
 * loaded library. The properties are plain get/set with no checks, so callers decide the order in
 * which they are filled.
 */
using System.CodeDom.Compiler;
using System.IO;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections {
	/// <summary>
	/// The ConfigXmLibBuildLoadContainer is a container for the ConfigXmlBuilder and the ConfigXmlLib
	/// so that the lib can be created and accessed in one  place.
	/// </summary>
	public class ConfigXmlLibBuildLoadContainer {
		/// <summary>
		/// Builder that produces the library source. It is stored only, and this class never calls
		/// it.
		/// </summary>
		private ConfigXmlLibSrcBuilder m_configXmlLibSrcBuilder;
		public ConfigXmlLibSrcBuilder ConfigXmlLibSrcBuilder {
			get { return m_configXmlLibSrcBuilder; }
			set { m_configXmlLibSrcBuilder = value; }
		}

		private CompilerResults m_configXmlLibSrcCompilerResults;
		public CompilerResults ConfigXmlLibSrcCompilerResults {
			get { return m_configXmlLibSrcCompilerResults; }
			set { m_configXmlLibSrcCompilerResults = value; }
		}

		/// <summary>
		/// Output folder and file name start empty rather than null, so the combined path can be
		/// read before either is set.
		/// </summary>
		private string m_configXmlLibPath = "";
		public string ConfigXmlLibPath {
			get { return m_configXmlLibPath; }
			set { m_configXmlLibPath = value; }
		}

		private string m_configXmlLibFileName = "";
		public string ConfigXmlLibFileName {
			get { return m_configXmlLibFileName; }
			set { m_configXmlLibFileName = value; }
		}

		/// <summary>
		/// Computed on every read. For example, folder "C:\out" and file "Lib.dll" give
		/// "C:\out\Lib.dll".
		/// </summary>
		public string ConfigXmlLibPathFileName {
			get { return Path.Combine(m_configXmlLibPath, m_configXmlLibFileName); }
		}

		private IConfigXmlLib m_configXmlLib;
		public IConfigXmlLib ConfigXmlLib {
			get { return m_configXmlLib; }
			set { m_configXmlLib = value; }
		}

	}
}
