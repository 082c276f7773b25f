/*
 * Defines serializable country and organization records. Each single-item class carries plain
 * strings, and each wrapper class carries a list of those items. Every value is a public property
 * marked as a data member over a private backing field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace com.selmelin
{
    #region Country Class
    [DataContract]
    public class SingleCountry
    {

        string _Country;
        /// <summary>
        /// Only members marked DataMember are serialized, so the property is written out rather
        /// than the unmarked backing field.
        /// </summary>
        [DataMember]
        public string Country
        {
            get { return _Country; }
            set { _Country = value; }
        }

    }

    [DataContract]
    public class AllCountries
    {
        /// <summary>
        /// Stays null until a caller assigns a list, so callers must set one before adding items.
        /// </summary>
        List<SingleCountry> _Countries;
        [DataMember]
        public List<SingleCountry> Countries
        {
            get { return _Countries; }
            set { _Countries = value; }
        }

    } 
    #endregion
    #region Org Class
    [DataContract]
    public class SingleOrg
    {

        string _OrgName;
        [DataMember]
        public string OrgName
        {
            get { return _OrgName; }
            set { _OrgName = value; }
        }

        string _OrgID;
        [DataMember]
        public string OrgID
        {
            get { return _OrgID; }
            set { _OrgID = value; }
        }

    }

    [DataContract]
    public class AllOrgs
    {
        /// <summary>
        /// Like the country list, this is null until assigned.
        /// </summary>
        List<SingleOrg> _Orgs;
        [DataMember]
        public List<SingleOrg> Orgs
        {
            get { return _Orgs; }
            set { _Orgs = value; }
        }

    } 
    #endregion
}
