/*
 * Field-only classes that nest into one reply about applications. The top-level model carries an
 * error message and code next to a value, and that value holds a reapplyed flag, a list of
 * applications and a list of active chats. Each application groups landlord, property, contract,
 * status and a requested date range.
 */
using Common;
using Dorvedor;
using System.Collections.Generic;

namespace Dorvedor.CloudModels
{
    public class Application : BaseCloudModel
    {
        public string error_message;
        public string error_code;
        public ApplicationValue value;
    }

    public class ApplicationValue
    {
        public bool reapplyed;
        public List<ApplicationInfo> applications;
        public List<ActiveChatInfo> active_chats;
    }

    public class ApplicationInfo
    {
        public Properties.LandLord landlord;
        public Properties.Property property;
        public Properties.BaseId application_id;
        public ContractInfo contract;
        /// <summary>
        /// The requested range reuses BirthdateBase, the same type that holds a landlord's
        /// birthdate in the listings reply.
        /// </summary>
        public Properties.BirthdateBase requested_date_from;
        public Properties.BirthdateBase requested_date_to;
        public string status;
        public bool stay;
    }

    public class ActiveChatInfo
    {
        public Properties.BaseId chat_id;
        public Properties.BaseId application_id;
        public bool new_message;
        public Properties.BirthdateBase actived_at;
    }

    public class ContractInfo
    {
        public string sign;
        public bool cosigner;
        /// <summary>
        /// Reuses the PriceInfo breakdown from Cost.cs.
        /// </summary>
        public PriceInfo service;

    }
}
