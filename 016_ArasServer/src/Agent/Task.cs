namespace Aras.Server.Agent
{
    /// <summary>
    /// Represents an agent task
    /// </summary>
    public enum Task
    {
        Conversion = 0, // is the default value of the first enum type
        Replication
    }
}
