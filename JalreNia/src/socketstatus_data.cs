/*
 * Two plain data holders: one with status text for five sockets, one with three size values kept
 * as strings.
 */
namespace JalreNia
{
    class socketstatus_data
    {
        /// <summary>
        /// Each property is a bare pass-through to its backing field; nothing is checked or
        /// converted.
        /// </summary>
        string agassckstatus_; public string agassckstatus { get { return agassckstatus_; } set { agassckstatus_ = value; } }
        string pumpsckstatus_; public string pumpsckstatus { get { return pumpsckstatus_; } set { pumpsckstatus_ = value; } }
        string tanksckstatus_; public string tanksckstatus { get { return tanksckstatus_; } set { tanksckstatus_ = value; } }
        string possckstatus_; public string possckstatus { get { return possckstatus_; } set { possckstatus_ = value; } }
        string ktmssckstatus_; public string ktmssckstatus { get { return ktmssckstatus_; } set { ktmssckstatus_ = value; } }
    }

    /// <summary>
    /// Groups three size readings as strings, so any number formatting is left to whoever sets
    /// them.
    /// </summary>
    class cleanstatus_data
    {
        /// <summary>
        /// All three stay null until assigned.
        /// </summary>
        string logtextsize_; public string logtextsize { get { return logtextsize_; } set { logtextsize_ = value; } }
        string logsqlsize_; public string logsqlsize { get { return logsqlsize_; } set { logsqlsize_ = value; } }
        string DBsize_; public string DBsize { get { return DBsize_; } set { DBsize_ = value; } }
    }

}
