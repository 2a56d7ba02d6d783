/*
 * Takes a snapshot of logical processor count, CPU architecture and memory figures once, in the
 * constructor, through the native system-info and memory-status calls. The properties return the
 * stored values, so the free-memory figures grow stale as the process runs. Machine name and OS
 * description are read afresh on every access.
 */
using System;

namespace CLRTools
{
    /// <summary>
    /// Provides processor and memory information about the executing machine.
    /// </summary>
    public class MachineInfo
    {
        /// <summary>
        /// Byte counts, filled once by GetMemoryInfo.
        /// </summary>
        ulong mPhysicalMem      = 0;
        ulong mAvailPhysicalMem = 0;
        ulong mVirtualMem       = 0;
        ulong mAvailVirtualMem  = 0;
        
        const string ProcessorQuery = "SELECT * FROM Win32_ComputerSystem";

        const string ProcCount      = "NumberOfProcessors";     // for WMI query

        const string CoreCount      = "NumberOfLogicalProcessors"; // for WMI query

        /// <summary>
        /// Overwritten by Environment.ProcessorCount, which counts the logical processors.
        /// </summary>
        uint mProcessors            = 1;

        /// <summary>
        /// Replaced in GetProcessorInfo, where it becomes true only for the IA64, AMD64 and ARM64
        /// architecture values.
        /// </summary>
        bool m64BitCPU              = true;

        /// <summary>
        /// Default constructor examines the executing system and places data in member variables
        /// for easy access via associated properties.
        /// </summary>
        public MachineInfo()
        {
            GetProcessorInfo();

            GetMemoryInfo();
        }

        private void GetMemoryInfo()
        {
            NativeMethods.MEMORYSTATUSEX mem            = new NativeMethods.MEMORYSTATUSEX();
 
            NativeMethods.GlobalMemoryStatusEx(mem);

            this.mPhysicalMem       = mem.ullTotalPhys;
            // GlobalMemoryStatusEx reports total virtual as the size of the process's user-mode
            // address space, not the page file.
            this.mVirtualMem        = mem.ullTotalVirtual;
            this.mAvailPhysicalMem  = mem.ullAvailPhys;
            this.mAvailVirtualMem   = mem.ullAvailVirtual;
        }

        private void GetProcessorInfo()
        {
            mProcessors = (uint) Environment.ProcessorCount;

            NativeMethods.SYSTEM_INFO info    = new NativeMethods.SYSTEM_INFO();
            
            // GetNativeSystemInfo reports the machine's real architecture even for a 32-bit
            // process under WOW64, so a 32-bit build on 64-bit Windows still sees AMD64.
            NativeMethods.GetNativeSystemInfo(ref info);
            
            switch ((NativeMethods.ProcessorArchitecture)info.wProcessorArchitecture)
            {
                case NativeMethods.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_IA64:
                    m64BitCPU = true;
                    break;
                case NativeMethods.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_AMD64:
                case NativeMethods.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM64:
                    m64BitCPU = true;
                    break;
                // 32-bit Intel, unknown and any unlisted architecture value count as not 64-bit.
                case NativeMethods.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL:   
                case NativeMethods.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_UNKNOWN: 
                default:
                    m64BitCPU = false;
                    break;
            }
        }

        /// <summary>
        /// Number of logical CPU's
        /// </summary>
        public uint Processors
        {
            get { return mProcessors; }
        }

        /// <summary>
        /// Indicates if the CPU architecture is 64bit
        /// </summary>
        public bool Is64BitCPU
        {
            get { return m64BitCPU; }
        }

        /// <summary>
        /// Total physical memory in bytes
        /// </summary>
        public ulong PhysicalMem
        {
            get { return mPhysicalMem; }
        }

        /// <summary>
        /// Available physical memory in bytes
        /// </summary>
        public ulong AvailPhysicalMem
        {
            get { return mAvailPhysicalMem; }
        }


        /// <summary>
        /// Total virtual memory in bytes
        /// </summary>
        public ulong VirtualMem
        {
            get { return mVirtualMem; }
        }

        /// <summary>
        /// Available virtual memory in bytes
        /// </summary>
        public ulong AvailVirtualMem
        {
            get { return mAvailVirtualMem; }
        }

        /// <summary>
        /// Name of computer
        /// </summary>
        public string MachineName
        {
            get { return System.Environment.MachineName; }
        }

        /// <summary>
        /// Operating system description
        /// </summary>
        public string OSDescription
        {
            get { return System.Environment.OSVersion.VersionString; }
        }
    }
}
