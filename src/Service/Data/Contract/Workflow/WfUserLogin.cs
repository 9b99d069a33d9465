namespace SoldeVex.PriveBex.Service.Data.Contract.Workflow
{
    /// <summary>
    /// The workflow's view of a signed-in user: the employee it acts as.
    /// </summary>
    public class WfUserLogin
    {
        public string emp_id { get; set; }
    }
}
