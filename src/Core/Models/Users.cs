/*
 * JSON models for users and for the API's answers about them: login and registration bodies, token
 * and user wrappers, leaderboards and records. Each answer type derives from EBResponse, so its
 * status can be read the same way, and carries its payload in data.
 */
using System.Collections.Generic;

namespace JallaTra.Core.Models
{
    /// <summary>An API answer: the server's status (200 when fine).</summary>
    public class EBResponse
    {
        public long status { get; set; }
    }

    public class EBTokenObject : EBResponse
    {
        public EBTokenData data { get; set; }
    }

    public class EBTokenData
    {
        public string code { get; set; }
        public long user_id { get; set; }
        public EBUser user { get; set; }
    }

    public class EBUser
    {
        public long id { get; set; }
        public string username { get; set; }
        public List<EBRecord> records { get; set; }
        /// <summary>
        /// Streak figures use the same EBRecord shape as records.
        /// </summary>
        public List<EBRecord> streak { get; set; }
        /// <summary>
        /// Starts as an empty list so groups can be added without a null check; a JSON null would
        /// still replace it with null.
        /// </summary>
        public List<EBGroup> groups { get; set; } = new List<EBGroup>();
        public List<EBIncentive> incentives { get; set; }
    }

    public class EBRecord
    {
        public long correct { get; set; }
        public long incorrect { get; set; }
        /// <summary>
        /// net is fractional, unlike the whole-number counts beside it.
        /// </summary>
        public double net { get; set; }
        public long active { get; set; }
    }

    public class EBGroup
    {
        public long id { get; set; }
    }

    /// <summary>A premium product the user holds for a site and sport.</summary>
    public class EBIncentive
    {
        public long site_id { get; set; }
        public long sport_id { get; set; }
    }

    public class EBUserRoot : EBResponse
    {
        public EBUser data { get; set; }
    }

    public class EBLeaderboard : EBResponse
    {
        public List<EBUser> data { get; set; }
    }

    public class EBLogin
    {
        public EBLoginUser user { get; set; }
        public string ip_address { get; set; }
        public string code { get; set; }
    }

    public class EBLoginUser
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    public class UserObject : EBResponse
    {
        public UserObjectData data { get; set; }
    }

    public class UserObjectData
    {
        public EBUser results { get; set; }
    }

    /// <summary>Registration body.</summary>
    public class Payload
    {
        public string username { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string password_repeat { get; set; }
        /// <summary>
        /// Starts with an empty PayloadGroups, so the body always has a groups object, whose add
        /// stays null unless it is set.
        /// </summary>
        public PayloadGroups groups { get; set; } = new PayloadGroups();
    }

    public class PayloadGroups
    {
        public string add { get; set; }
    }
}
