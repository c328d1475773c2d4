/*
 * Read-only configuration in three levels: a config yields groups, each group gives a client
 * namespace and its classes, and each class gives interfaces, class name and XML namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServiceClientGenerator {
    public interface IWebServiceConfig
    {
        IEnumerable<IWebServiceGroupConfig> Groups { get; }
    }
    public interface IWebServiceGroupConfig
    {
        string ClientNamespace { get; }

        IEnumerable<IWebServiceClassConfig> Classes { get; }
    }

    public interface IWebServiceClassConfig
    {
        ICollection<Type> Interfaces { get; }

        string ClientClassName { get; }

        string XmlNamespace { get; }
    }
}
