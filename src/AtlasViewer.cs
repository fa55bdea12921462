/*
 * Declares an empty singleton component with no members of its own.
 */
using UnityEngine;
using PelvaNix.Utilities;

public class AtlasViewer : SingletonComponent<AtlasViewer> {

}
