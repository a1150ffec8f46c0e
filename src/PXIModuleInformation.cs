/*
 * Defines the numeric information codes passed to the PXISA system-module and peripheral-module
 * GetInformation calls, one enum for each kind of module.
 */
namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// PXISA information codes for PXISA_SystemModule_GetInformation.
    /// </summary>
    public enum PXISystemModuleInformation
    {
        PXISA_SM_INFO_LINK_WIDTH_MAX = 0,
        PXISA_SM_INFO_LINK_WIDTH_MAX_LNK2 = 1,
        PXISA_SM_INFO_LINK_WIDTH_MAX_LNK3 = 2,
        PXISA_SM_INFO_LINK_WIDTH_MAX_LNK4 = 3,
        PXISA_SM_INFO_LINK_WIDTH_MAX_LNK5 = 4,
        PXISA_SM_INFO_LINK_WIDTH_MAX_LNK6 = 5,
        /// <summary>
        /// Link-specific codes run in order from the code of link 1, so link N uses that code plus
        /// N minus 1. For example, the link-width codes run from 0 to 5 and the bus-number codes
        /// from 101 to 104. The link count has a code of its own.
        /// </summary>
        PXISA_SM_INFO_LINK_COUNT = 100,
        PXISA_SM_INFO_PCI_BUS_NUMBER = 101,
        PXISA_SM_INFO_PCI_BUS_NUMBER_LNK2 = 102,
        PXISA_SM_INFO_PCI_BUS_NUMBER_LNK3 = 103,
        PXISA_SM_INFO_PCI_BUS_NUMBER_LNK4 = 104,
        PXISA_SM_INFO_SUB_PCI_BUS_NUMBER = 105,
        PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK2 = 106,
        PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK3 = 107,
        PXISA_SM_INFO_SUB_PCI_BUS_NUMBER_LNK4 = 108
    };

    /// <summary>
    /// PXISA information codes for PXISA_PeripheralModule_GetInformation(Ex).
    /// </summary>
    public enum PXIPeripheralModuleInformation
    {
        /// <summary>
        /// The peripheral-module codes are sparse. Only 0, 101 and 102 are defined, and no other
        /// value belongs to this enum.
        /// </summary>
        PXISA_PM_INFO_LINK_WIDTH_MAX = 0,
        PXISA_PM_INFO_LINK_WIDTH_NEGOTIATED = 101,
        PXISA_PM_INFO_PXI_SLOT = 102
    };
}
