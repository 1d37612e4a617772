/*
 * Resolves the application's root directory, preferring the current AppDomain's RelativeSearchPath
 * and falling back to its BaseDirectory; trailing backslashes are trimmed and exactly one is
 * appended.
 */
using System;

namespace ElteTor.Aliexpress.Common.Utility
{
    public class SysPathBaseClass
    {
        public SysPathBaseClass()
        {

        }

        /// <summary>
        /// 系统程序的根目录
        /// </summary>
        public static string SysPath
        {
            get
            {
                string _SysPath = "";
                // The local starts empty, so this branch runs and the path is recomputed on every
                // read.
                if (string.IsNullOrEmpty(_SysPath))
                {
                    if (string.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
                        _SysPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\";
                    else
                        _SysPath = AppDomain.CurrentDomain.RelativeSearchPath.TrimEnd('\\') + "\\";
                }
                return _SysPath;
            }
        }
    }
}
