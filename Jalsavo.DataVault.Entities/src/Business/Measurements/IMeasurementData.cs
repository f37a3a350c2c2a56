using System;

namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    /// <summary>
    /// This is a base interface for data sent through the system. Modules 
    /// may send strongly typed objects of any type implementing this interface. 
    /// </summary>
    public interface IMeasurementData
    {
        /// <summary>
        /// The class type of the instance, in order to deserialize generalized object graphs.
        /// </summary>
        string ClassType { get; }
        /// <summary>
        /// The version of the measurement data, to keep track
        /// of changes in structure over time.
        /// </summary>
        int Version { get; }
        /// <summary>
        /// The value of the measurement. The actual value to return will be defined by the individual measurement data types.
        /// </summary>
        object Value { get; set; }
    }
}
