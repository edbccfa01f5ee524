/// <summary>
/// Lists four threat vectors: artifacts, portal, pathogen and invasion.
/// </summary>
public enum ThreatVectors { ARTIFACTS, PORTAL, PATHOGEN, INVASION}
