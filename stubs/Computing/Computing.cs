// Stand-in for the host platform's SDK: a compute task's progress and title.
namespace Kingdee.BOS.Computing
{
    public class SimpleComputeTask
    {
        public int Progress { get; set; }
        public string Title { get; set; }
    }
}
