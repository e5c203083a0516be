// Stand-in for Tekla Open API's Tekla.Structures.Model. Tekla Structures, the CAD host, is not rebuilt: a part here
// only holds what its caller gives it (report properties, profile string, centre line) and hands it back.
using System.Collections;
using System.Collections.Generic;

namespace Tekla.Structures.Model
{
    public class Model
    {
    }

    public class ModelObject
    {
        /// the report properties the part holds: a string or a double under each name
        public Dictionary<string, object> ReportProperties = new Dictionary<string, object>();

        public bool GetReportProperty(string name, ref string value)
        {
            return GetHeld(name, ref value);
        }

        public bool GetReportProperty(string name, ref double value)
        {
            return GetHeld(name, ref value);
        }

        private bool GetHeld<T>(string name, ref T value)
        {
            object held;
            if (!ReportProperties.TryGetValue(name, out held) || !(held is T))
                return false;
            value = (T)held;
            return true;
        }
    }

    public class Profile
    {
        public string ProfileString = "";
    }

    public abstract class Part : ModelObject
    {
        public Profile Profile = new Profile();
        /// the centre-line points the part holds
        public ArrayList CenterLine = new ArrayList();

        public ArrayList GetCenterLine(bool withCutsFittings)
        {
            return new ArrayList(CenterLine);
        }
    }

    public class Beam : Part
    {
    }

    public class PolyBeam : Part
    {
    }
}
