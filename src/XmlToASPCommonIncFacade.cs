/*
 * Holds a root path given to the constructor and exposes it through a read-write property. Both
 * the constructor and the setter store the value unchanged, with no check, so null is kept as
 * null.
 */
using Jaldetia.Configurator.BO;

namespace Jaldetia.Configurator
{
    public class XmlToAspCommonIncFacade
    {
        string _pathToJaldetiaRoot = string.Empty;
        public XmlToAspCommonIncFacade(string pathToJaldetiaRoot)
        {
            _pathToJaldetiaRoot = pathToJaldetiaRoot;
        }
        #region Properties
        public string PathToJaldetiaRoot
        {
            get { return _pathToJaldetiaRoot; }
            set { _pathToJaldetiaRoot = value; }
        }
        #endregion
    }
}
