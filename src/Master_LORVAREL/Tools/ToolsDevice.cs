using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Master_LORVAREL.Tools
{
    /// <summary>
    /// Walks the Windows device tree through Cfgmgr32 and collects each device instance ID once.
    /// </summary>
    internal class ToolsDevice
    {
        /// <summary>
        /// These sets are static and cleared at the start of each enumeration, so concurrent calls
        /// share them.
        /// </summary>
        private static HashSet<string> seenDevices = new HashSet<string>();
        private static HashSet<uint> seenDevInst   = new HashSet<uint>();

        /// <summary>
        /// Buffer size in characters. An ID that does not fit makes CM_Get_Device_ID fail, and that
        /// device takes the "Unknown Device" path.
        /// </summary>
        private const int MAX_DEVICE_ID_LEN = 200;
        
        private static class CR
        {
            public const int SUCCESS = 0;
        }

        private enum CM_LOCATE_DEVNODE
        {
            NORMAL = 0
        }

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Locate_DevNode(out uint pdnDevInst, IntPtr pDeviceID, CM_LOCATE_DEVNODE ulFlags);

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Get_Child(out uint pdnDevInst, uint dnDevInst, uint ulFlags);

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Get_Sibling(out uint pdnDevInst, uint dnDevInst, uint ulFlags);
        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Get_Device_ID(uint dnDevInst, StringBuilder buffer, int bufferLen, uint ulFlags);

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Get_DevNode_Status(out uint pulStatus, out uint pulProblemNumber, uint dnDevInst, uint ulFlags);
        
        public static List<string> EnumerateAllDevicesAndReturnList()
        {
            seenDevices.Clear();
            seenDevInst.Clear();

            // 1) Получаем корень дерева устройств.
            var rootCr = CM_Locate_DevNode(out uint rootDevInst, IntPtr.Zero, CM_LOCATE_DEVNODE.NORMAL);
            if (rootCr != CR.SUCCESS)
                return new List<string>();

            // 2) Рекурсивно обходим все дочерние и соседние устройства.
            var listString = new List<string>();
            EnumerateDevicesRecursive(rootDevInst, ref listString);

            return listString;
        }
        
        /// <summary>
        /// Depth-first: the child subtree first, then each sibling in turn. Each sibling call also
        /// walks its own later siblings. seenDevInst cuts those repeats short, so every node is
        /// handled once, but the recursion depth grows with the length of a sibling chain.
        /// </summary>
        private static void EnumerateDevicesRecursive(uint devInst, ref List<string> listString)
        {
            // Если это устройство уже встречалось по devInst, не идём дальше.
            if (seenDevInst.Contains(devInst))
                return;
            seenDevInst.Add(devInst);

            // Добавляем DeviceID текущего устройства в список.
            // Если DeviceID дубликатен, добавлять не будем.
            AddDeviceId(devInst, ref listString);

            // Ищем дочернее устройство
            if (CM_Get_Child(out uint childDevInst, devInst, 0) == CR.SUCCESS)
            {
                EnumerateDevicesRecursive(childDevInst, ref listString);
            }

            // Ищем соседнее устройство
            uint siblingDevInst;
            uint currentDevInst = devInst; // Запоминаем текущее устройство
            while (CM_Get_Sibling(out siblingDevInst, currentDevInst, 0) == CR.SUCCESS)
            {
                currentDevInst = siblingDevInst; // Переходим к следующему соседнему устройству
                EnumerateDevicesRecursive(siblingDevInst, ref listString);
            }
        }
        
        private static void AddDeviceId(uint devInst, ref List<string> listString)
        {
            var sb = new StringBuilder(MAX_DEVICE_ID_LEN);
            var cr = CM_Get_Device_ID(devInst, sb, MAX_DEVICE_ID_LEN, 0);
            if (cr != CR.SUCCESS)
                sb.Append("Unknown Device");
            string devIdStr = sb.ToString();
            
            // Если DeviceID уже был, значит это дубликат (не менее 2-го в дереве, но по ID тот же).
            // Мы ещё проверяли seenDevInst, но иногда Windows позволяет разным devInst один DeviceID (хотя редко).
            // Чтобы не выводить дубликат, делаем проверку и по ID.
            if (seenDevices.Contains(devIdStr))
                return;
            seenDevices.Add(devIdStr);

            uint status;
            uint problemNumber;
            CM_Get_DevNode_Status(out status, out problemNumber, devInst, 0);
            listString.Add(devIdStr);
        }
    }
}
