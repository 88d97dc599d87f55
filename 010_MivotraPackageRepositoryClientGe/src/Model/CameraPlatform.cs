/*
 * The camera platforms the package repository knows, as CameraPlatformValueConverter reads and
 * writes them (CPP3 ... CPP16, CPP7.3, CPP14.1/.2/.3/.M, CPP_ENC). Unknown (0) stands for a
 * platform the program could not resolve; it has no wire value.
 */
namespace Mivotra.PackageRepository.Client.Generated.Model
{
    /// <summary>
    /// Defines CameraPlatform
    /// </summary>
    public enum CameraPlatform
    {
        /// <summary>No platform resolved (not sent)</summary>
        Unknown = 0,

        /// <summary>Enum CPP3 for value: CPP3</summary>
        CPP3 = 1,

        /// <summary>Enum CPP4 for value: CPP4</summary>
        CPP4 = 2,

        /// <summary>Enum CPP5 for value: CPP5</summary>
        CPP5 = 3,

        /// <summary>Enum CPP6 for value: CPP6</summary>
        CPP6 = 4,

        /// <summary>Enum CPP7 for value: CPP7</summary>
        CPP7 = 5,

        /// <summary>Enum CPP73 for value: CPP7.3</summary>
        CPP73 = 6,

        /// <summary>Enum CPP13 for value: CPP13</summary>
        CPP13 = 7,

        /// <summary>Enum CPP141 for value: CPP14.1</summary>
        CPP141 = 8,

        /// <summary>Enum CPP142 for value: CPP14.2</summary>
        CPP142 = 9,

        /// <summary>Enum CPP143 for value: CPP14.3</summary>
        CPP143 = 10,

        /// <summary>Enum CPP14M for value: CPP14.M</summary>
        CPP14M = 11,

        /// <summary>Enum CPP15 for value: CPP15</summary>
        CPP15 = 12,

        /// <summary>Enum CPP16 for value: CPP16</summary>
        CPP16 = 13,

        /// <summary>Enum CPPENC for value: CPP_ENC</summary>
        CPPENC = 14
    }
}
