using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace PELRETEC.Firewalls
{
    /// <summary>
    /// Blocks the IP lists with Windows Filtering Platform filters (fwpuclnt.dll). WFP is on while
    /// this program's persistent sublayer exists (Start adds it, Close removes it). Each list idx
    /// (0 telemetry, 1 extra, 2 update) has one persistent filter with a fixed key in it that blocks
    /// outbound IPv4 connections to the list's addresses; the filter's name ends with the list
    /// version, e.g. "Blocker MicrosoftTelemetry V52".
    /// </summary>
    public class WfpWrap
    {
        private const uint RpcCAuthnWinnt = 10;
        private const uint FwpUint32 = 3;
        private const uint FwpRangeType = 0x102;
        private const uint FwpMatchEqual = 0;
        private const uint FwpMatchRange = 5;
        private const uint FwpActionBlock = 0x1001;
        private const uint FwpmFilterFlagPersistent = 0x1;
        // A hard block: no other sublayer can turn it into a permit.
        private const uint FwpmFilterFlagClearActionRight = 0x8;
        private const uint FwpmSublayerFlagPersistent = 0x1;

        private static readonly Guid LayerAleAuthConnectV4 = new Guid("c38d57d1-05a7-4c33-904f-7fbceee60e82");
        private static readonly Guid ConditionIpRemoteAddress = new Guid("b235ae9a-1d64-49b8-a44c-5ff3d9095045");
        private static readonly Guid SubLayerKey = new Guid("4a073362-8393-4da8-99b6-aab37ada3d50");
        private static readonly Guid[] FilterKeys =
        {
            new Guid("918b5fc2-dab4-4548-a4be-9a26b4bc1970"),
            new Guid("a9d0b180-ddfb-4768-997f-86e4f312d575"),
            new Guid("1dbf2fac-e14f-4082-8329-9e14c74a385c")
        };

        private IntPtr _engine;

        /// <summary>
        /// Opens a session with the filter engine; throws where there is none.
        /// </summary>
        public WfpWrap()
        {
            Open();
        }

        private void Open()
        {
            var result = FwpmEngineOpen0(null, RpcCAuthnWinnt, IntPtr.Zero, IntPtr.Zero, out _engine);
            if (result != 0) throw new Win32Exception((int)result);
        }

        public bool Exist()
        {
            if (FwpmSubLayerGetByKey0(_engine, SubLayerKey, out var subLayer) != 0) return false;
            FwpmFreeMemory0(ref subLayer);
            return true;
        }

        public void Start()
        {
            if (_engine == IntPtr.Zero) Open();

            var subLayer = new FWPM_SUBLAYER0
            {
                subLayerKey = SubLayerKey,
                displayData = { name = "Blocker", description = "Blocker IP lists" },
                flags = FwpmSublayerFlagPersistent,
                weight = ushort.MaxValue
            };
            // Fails harmlessly when the sublayer is already there.
            FwpmSubLayerAdd0(_engine, subLayer, IntPtr.Zero);
        }

        /// <summary>
        /// Removes the sublayer, which WFP refuses while a filter is left in it, and ends the session.
        /// </summary>
        public void Close()
        {
            FwpmSubLayerDeleteByKey0(_engine, SubLayerKey);
            FwpmEngineClose0(_engine);
            _engine = IntPtr.Zero;
        }

        /// <summary>
        /// exist: list idx has the filter of version ver. entered: it has a filter of another version.
        /// </summary>
        public void CheckFilter(int idx, ushort ver, out bool exist, out bool entered)
        {
            exist = entered = false;
            if (FwpmFilterGetByKey0(_engine, FilterKeys[idx], out var filter) != 0) return;

            var name = Marshal.PtrToStructure<FWPM_FILTER0>(filter).displayData.name;
            FwpmFreeMemory0(ref filter);

            // The name is the list's prefix, which ends with "V", and the version.
            exist = name.EndsWith("V" + ver, StringComparison.Ordinal);
            entered = !exist;
        }

        public void RemoveFilter(int idx)
        {
            FwpmFilterDeleteByKey0(_engine, FilterKeys[idx]);
        }

        /// <summary>
        /// Adds the filter of list idx, named name + ver, that blocks the addresses in ips: single
        /// IPv4 addresses or "a-b" ranges. False if an address is not one or WFP refuses the filter.
        /// </summary>
        public bool CreateFilter(int idx, string name, ushort ver, string desc, List<string> ips)
        {
            // A filter without conditions would block every connection.
            if (ips.Count == 0) return false;

            var memory = new List<IntPtr>();
            try
            {
                // Conditions on the same field match if any one does.
                var conditionSize = Marshal.SizeOf<FWPM_FILTER_CONDITION0>();
                var conditions = Alloc(memory, conditionSize * ips.Count);
                for (var i = 0; i < ips.Count; i++)
                {
                    var condition = new FWPM_FILTER_CONDITION0 { fieldKey = ConditionIpRemoteAddress, matchType = FwpMatchEqual };
                    var ends = ips[i].Split('-');
                    if (ends.Length == 2)
                    {
                        var range = Alloc(memory, Marshal.SizeOf<FWP_RANGE0>());
                        Marshal.StructureToPtr(new FWP_RANGE0 { valueLow = Address(ends[0]), valueHigh = Address(ends[1]) }, range, false);
                        condition.matchType = FwpMatchRange;
                        condition.conditionValue = new FWP_VALUE0 { type = FwpRangeType, value = range };
                    }
                    else
                    {
                        condition.conditionValue = Address(ips[i]);
                    }
                    Marshal.StructureToPtr(condition, conditions + i * conditionSize, false);
                }

                var filter = new FWPM_FILTER0
                {
                    filterKey = FilterKeys[idx],
                    displayData = { name = name + ver, description = desc },
                    flags = FwpmFilterFlagPersistent | FwpmFilterFlagClearActionRight,
                    layerKey = LayerAleAuthConnectV4,
                    subLayerKey = SubLayerKey,
                    numFilterConditions = (uint)ips.Count,
                    filterCondition = conditions,
                    action = { type = FwpActionBlock }
                };
                return FwpmFilterAdd0(_engine, filter, IntPtr.Zero, out _) == 0;
            }
            catch (FormatException)
            {
                return false;
            }
            finally
            {
                memory.ForEach(Marshal.FreeHGlobal);
            }
        }

        private static IntPtr Alloc(List<IntPtr> memory, int size)
        {
            var pointer = Marshal.AllocHGlobal(size);
            memory.Add(pointer);
            return pointer;
        }

        /// <summary>
        /// An IPv4 address as an FWP_UINT32 in host byte order, as WFP compares it. Only the low 32
        /// bits of the union are read, so the sign extension of the cast does not matter.
        /// </summary>
        private static FWP_VALUE0 Address(string text)
        {
            var address = IPAddress.Parse(text.Trim());
            if (address.AddressFamily != AddressFamily.InterNetwork) throw new FormatException(text + " is not an IPv4 address.");

            var b = address.GetAddressBytes();
            return new FWP_VALUE0 { type = FwpUint32, value = (IntPtr)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]) };
        }

        #region fwpuclnt.dll

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FWPM_DISPLAY_DATA0
        {
            public string name;
            public string description;
        }

        private struct FWP_BYTE_BLOB
        {
            public uint size;
            public IntPtr data;
        }

        /// <summary>
        /// Also FWP_CONDITION_VALUE0: the type and a pointer-sized union, of which this class uses
        /// the uint32 and the pointers.
        /// </summary>
        private struct FWP_VALUE0
        {
            public uint type;
            public IntPtr value;
        }

        private struct FWP_RANGE0
        {
            public FWP_VALUE0 valueLow;
            public FWP_VALUE0 valueHigh;
        }

        private struct FWPM_FILTER_CONDITION0
        {
            public Guid fieldKey;
            public uint matchType;
            public FWP_VALUE0 conditionValue;
        }

        private struct FWPM_ACTION0
        {
            public uint type;
            public Guid filterType;
        }

        private struct FWPM_SUBLAYER0
        {
            public Guid subLayerKey;
            public FWPM_DISPLAY_DATA0 displayData;
            public uint flags;
            public IntPtr providerKey;
            public FWP_BYTE_BLOB providerData;
            public ushort weight;
        }

        private struct FWPM_FILTER0
        {
            public Guid filterKey;
            public FWPM_DISPLAY_DATA0 displayData;
            public uint flags;
            public IntPtr providerKey;
            public FWP_BYTE_BLOB providerData;
            public Guid layerKey;
            public Guid subLayerKey;
            public FWP_VALUE0 weight;
            public uint numFilterConditions;
            public IntPtr filterCondition;
            public FWPM_ACTION0 action;
            // union { UINT64 rawContext; GUID providerContextKey; }: 16 bytes aligned as a UINT64.
            public ulong rawContext;
            public ulong providerContextKeyEnd;
            public IntPtr reserved;
            public ulong filterId;
            public FWP_VALUE0 effectiveWeight;
        }

        [DllImport("fwpuclnt.dll", CharSet = CharSet.Unicode)]
        private static extern uint FwpmEngineOpen0(string serverName, uint authnService, IntPtr authIdentity, IntPtr session, out IntPtr engineHandle);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmEngineClose0(IntPtr engineHandle);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmSubLayerAdd0(IntPtr engineHandle, in FWPM_SUBLAYER0 subLayer, IntPtr sd);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmSubLayerGetByKey0(IntPtr engineHandle, in Guid key, out IntPtr subLayer);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmSubLayerDeleteByKey0(IntPtr engineHandle, in Guid key);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmFilterAdd0(IntPtr engineHandle, in FWPM_FILTER0 filter, IntPtr sd, out ulong id);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmFilterGetByKey0(IntPtr engineHandle, in Guid key, out IntPtr filter);

        [DllImport("fwpuclnt.dll")]
        private static extern uint FwpmFilterDeleteByKey0(IntPtr engineHandle, in Guid key);

        [DllImport("fwpuclnt.dll")]
        private static extern void FwpmFreeMemory0(ref IntPtr p);

        #endregion
    }
}
