/*
 * Holds status text for five named services as a plain string bag, with no logic of its own.
 */
namespace JalreNia
{
    class servicestatus_data
    {
        /// <summary>
        /// Each property only reads and writes its backing field, with no checks, so a value stays
        /// null until it is set.
        /// </summary>
        string agassrvstatus_; public string agassrvstatus { get { return agassrvstatus_; } set { agassrvstatus_ = value; } }
        string pumpsrvstatus_; public string pumpsrvstatus { get { return pumpsrvstatus_; } set { pumpsrvstatus_ = value; } }
        string tanksrvstatus_; public string tanksrvstatus { get { return tanksrvstatus_; } set { tanksrvstatus_ = value; } }
        string possrvstatus_; public string possrvstatus { get { return possrvstatus_; } set { possrvstatus_ = value; } }
        string ktmssrvstatus_; public string ktmssrvstatus { get { return ktmssrvstatus_; } set { ktmssrvstatus_ = value; } }
    }

}
