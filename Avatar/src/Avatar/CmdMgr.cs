/*
 * Builds the merged command code that Message.cmdMerge carries: the module id sits in the high 16
 * bits and the command id in the low 16 bits, so module 2 with command 5 gives 0x00020005.
 */
namespace Avatar
{
/// <summary>
/// 命令码工具类
/// </summary>
public class CmdMgr
{
    /// <summary>
    /// 合并模块号与命令号
    /// </summary>
    /// <param name="cmd">模块号, 高16位</param>
    /// <param name="subCmd">命令号, 低16位</param>
    public static int getMergeCmd(int cmd, int subCmd)
    {
        return (cmd << 16) | subCmd;
    }
}
}
