/*
 * Declares three callback shapes that take a message, alone or with a Category level or a tag.
 */
namespace TorroVik
{
    /// <summary>
    /// 封装后日志接口：简单实用
    /// </summary>
    public delegate void LoggerHandler(string message);
    public delegate void LoggerWithLevelHandler(Category level, string message);
    public delegate void LoggerWithTagHandler(string tag, string message);
}
