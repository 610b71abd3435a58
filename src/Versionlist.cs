/*
 * Reads a version list from XML, given as a file path or a stream, into one lazily created shared
 * instance. Both loaders parse into an XmlDocument and hand it to ParseXml, which records the
 * newest version and one VersionInfo per VERSION element, with its UPDATE patches keyed by
 * destination version.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Versionlist  {
	static Versionlist instance;
	public static Versionlist Instance {
		get {
			if( instance == null ) {
				instance = new Versionlist();
			}

			return instance;
		}
	}

	string latestVersion;
	public string LatestVersion {
		get{ return latestVersion; }
	}
	public string LatestVersionPath {
		get{
			// The newest version is matched against each entry's index attribute, not its name.
			// The result is null when no entry matches.
			var version = GetVersionInfo( latestVersion );
			if( version == null )
				return null;
			
			return version.path;
		}
	}

	List<VersionInfo> versionList = new List<VersionInfo>(10);

	Versionlist(){}

	public VersionInfo GetVersionInfo( string index ){
		// Linear search where the first match wins, so a later entry with a duplicate index is
		// never returned.
		return versionList.Find( (obj)=>{
			if( obj.index == index )
				return true;
			return false;
		});
	}

	bool ParseXml( XmlDocument doc ){
		try {
			if( doc.ChildNodes != null ) {
				foreach( XmlNode node in doc.ChildNodes ) {
					if( node.Name == "VERSIONLIST" ) {
						// A missing attribute throws here and is caught below, but entries already
						// added stay in the list.
						latestVersion = node.Attributes["newestversion"].Value;
						if( node.ChildNodes != null ) {
							foreach( XmlNode childVersion in node.ChildNodes ) {
								if( childVersion.Name == "VERSION" ) {
									VersionInfo versionInfo = new VersionInfo();
									versionInfo.index = childVersion.Attributes["index"].Value;
									versionInfo.name = childVersion.Attributes["name"].Value;
									versionInfo.path = childVersion.Attributes["downloadpath"].Value;

									if( childVersion.ChildNodes != null ) {
										foreach( XmlNode childUpdate in childVersion.ChildNodes ) {
											if( childUpdate.Name == "UPDATE" ) {
												versionInfo.Add( childUpdate.Attributes["destversion"].Value,
																childUpdate.Attributes["patch"].Value   );
											}
										}
									}
									// The list is never cleared, so each load appends to it.
									versionList.Add( versionInfo );
									Debug.Log( versionInfo );
								}
							}
						}
					}
				}
			}
		} catch( System.Exception e ){
			Debug.LogError(e);
			return false;
		}
		return true;
	}

	public bool LoadFromFile(string filePath)
	{
		XmlDocument doc = new XmlDocument ();
		// A null resolver keeps the loader from fetching external resources.
		doc.XmlResolver = null;
		try{
			doc.Load(filePath);
		}catch( System.Exception e ){
			Debug.LogError(e);
			return false;
		}
	
		return ParseXml(doc);
	}

	public bool LoadFromStream(System.IO.Stream inStream)
	{
		XmlDocument doc = new XmlDocument ();
		doc.XmlResolver = null;
		try{
			doc.Load(inStream);
		}catch( System.Exception e ){
			Debug.LogError(e);
			return false;
		}
		
		return ParseXml(doc);
	}
}
