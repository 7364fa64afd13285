namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    using System;
    using System.Net;
    using System.Windows.Forms;
    using Agilent.Cdf.Api;
    using Agilent.Cdf.Api.SystemManagement;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary>
    /// SCPI commands associated with LAN network configuration.
    /// </summary>
    internal sealed class NetworkCommands : ScpiCommands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkCommands"/> class.
        /// </summary>
        /// <param name="scpiTree">SCPI tree instance</param>
        private NetworkCommands( ScpiTree scpiTree )
            : base( scpiTree, "SYSTem:COMMunicate:LAN" )
        {
        }

        /// <summary>
        /// Modifies the SCPI tree to include the nodes for the LAN configuration.
        /// </summary>
        /// <param name="scpiTree">SCPI tree to update</param>
        internal static void AddNetworkNodes( ScpiTree scpiTree )
        {
            // Create an instance of this class to get access to the parent node.
            NetworkCommands instance = new NetworkCommands( scpiTree );

            // Create and initialize a parameter and command action to handle the network configuration.
            StringParameter parameter = new StringParameter( new StringDataElement( string.Empty ) );
            // A command and its query share one StringParameter and its data element. The command
            // reads its argument from that element, and the query writes its reply into the same
            // element.
            ScpiParameter[] parameters = new ScpiParameter[] { parameter };
            CommandUIAction commandAction = new CommandUIAction(
                new LanCommandHandler( instance.LanAddress ),
                null,
                new DataElement[]
                            {
                                parameter.DataElement
                            } );

            // Create and initialize a query action to handle the address query.
            QueryUIAction queryAction = new QueryUIAction( new
                LanQueryHandler( instance.LanAddressQuery ), parameter.DataElement, null );

            // Create a SCPI command/query and the corresponding node, then add the node to the SCPI tree.
            ScpiCommand command = new ScpiCommand( parameters, commandAction );
            // The query gets the parameter array as well as the action, so the reply formats
            // through the same string parameter that the command uses.
            ScpiQuery query = new ScpiQuery( null, queryAction, parameters );
            ScpiNode theNode = new ScpiNode( "ADDRess", command, query );
            // The node name is in SCPI short/long form, so "ADDRess" matches ADDR or ADDRESS under
            // SYSTem:COMMunicate:LAN.
            instance.ParentNode.AddChild( theNode );

            // Create and initialize a parameter and command action to handle the network configuration.
            parameter = new StringParameter( new StringDataElement( string.Empty ) );
            parameters = new ScpiParameter[] { parameter };
            commandAction = new CommandUIAction(
                new LanCommandHandler( instance.LanDefaultGateway ),
                null,
                new DataElement[]
                            {
                                parameter.DataElement
                            } );

            // Create and initialize a query action to handle the default gateway query.
            queryAction = new QueryUIAction( new LanQueryHandler( instance.LanDefaultGatewayQuery ),
                                             parameter.DataElement,
                                             null );

            // Create a SCPI command/query and the corresponding node, then add the node to the SCPI tree.
            command = new ScpiCommand( parameters, commandAction );
            query = new ScpiQuery( null, queryAction, parameters );
            theNode = new ScpiNode( "DGATeway", command, query );
            instance.ParentNode.AddChild( theNode );

            // Create and initialize a parameter and query action to handle the host name query.
            parameter = new StringParameter( new StringDataElement( string.Empty ) );
            // A fresh parameter is created for every node, so no two nodes share a data element.
            parameters = new ScpiParameter[] { parameter };
            queryAction = new QueryUIAction( new LanQueryHandler( instance.LanHostNameQuery ),
                                             parameter.DataElement,
                                             null );

            query = new ScpiQuery( null, queryAction, parameters );
            // The host name is query-only, so it has no command and a null command is passed.
            theNode = new ScpiNode( "HNAMe", null, query );
            instance.ParentNode.AddChild( theNode );

            // Create and initialize a parameter and command action to handle the network configuration.
            parameter = new StringParameter( new StringDataElement( string.Empty ) );
            parameters = new ScpiParameter[] { parameter };
            commandAction = new CommandUIAction(
                new LanCommandHandler( instance.LanSubnetMask ),
                null,
                new DataElement[]
                            {
                                parameter.DataElement
                            } );

            // Create and initialize a query action to handle the subnet mask query.
            queryAction = new QueryUIAction( new LanQueryHandler( instance.LanSubnetMaskQuery ),
                                             parameter.DataElement,
                                             null );

            // Create a SCPI command/query and the corresponding node, then add the node to the SCPI tree.
            command = new ScpiCommand( parameters, commandAction );
            query = new ScpiQuery( null, queryAction, parameters );
            theNode = new ScpiNode( "SMASk", command, query );
            instance.ParentNode.AddChild( theNode );

            // Create and initialize a parameter and query action to handle the MAC address query.
            parameter = new StringParameter( new StringDataElement( string.Empty ) );
            parameters = new ScpiParameter[] { parameter };
            queryAction = new QueryUIAction( new LanQueryHandler( instance.LanMacAddressQuery ),
                                             parameter.DataElement,
                                             null );

            query = new ScpiQuery( null, queryAction, parameters );
            // The MAC address is query-only and read from the stored network configuration.
            theNode = new ScpiNode( "MAC", null, query );
            instance.ParentNode.AddChild( theNode );
        }

        /// <summary>Configures the IP address of the LAN port.</summary>
        /// <param name="ipAddress">IP address.</param>
        private void LanAddress( string ipAddress )
        {
            // The address is validated before anything is written, so a rejected value leaves the
            // stored configuration untouched. The caller receives InvalidFormat with the
            // address-specific message.
            if ( !IsValidIPAddress( ipAddress, false ) )
            {
                throw new InstrumentException( ScpiStatusNumber.InvalidFormat,
                                               ScpiCustomStrings.BadIpAddressFormat, ipAddress );
            }

            LanAddress_Framework( ipAddress );
        }

        /// <summary>
        /// Returns the address of the LAN port.
        /// </summary>
        /// <returns>The actual address of the LAN port.</returns>
        private string LanAddressQuery()
        {
            return LanAddressQuery_Framework();
        }
        /// <summary>Configures the default gateway.</summary>
        /// <param name="ipGateway">IP gateway.</param>
        private void LanDefaultGateway( string ipGateway )
        {
            // The gateway follows the same rules as a host address, multicast and loopback
            // included. It is not checked against the current address or subnet.
            if ( !IsValidIPAddress( ipGateway, false ) )
            {
                throw new InstrumentException( ScpiStatusNumber.InvalidFormat,
                                               ScpiCustomStrings.BadGatewayIpAddressFormat, ipGateway );
            }

            LanDefaultGateway_Framework( ipGateway );
        }

        /// <summary>Default gateway.</summary>
        /// <returns>Default gateway</returns>
        private string LanDefaultGatewayQuery()
        {
            return LanDefaultGatewayQuery_Framework();
        }

        /// <summary>Configures the subnet mask.</summary>
        /// <param name="mask">Subnet mask.</param>
        private void LanSubnetMask( string mask )
        {
            // Passing true skips the multicast and loopback tests, because valid masks such as
            // 255.x.x.x would otherwise fail them.
            if ( !IsValidIPAddress( mask, true ) )
            {
                throw new InstrumentException( ScpiStatusNumber.InvalidFormat,
                                               ScpiCustomStrings.BadSubnetFormat, mask );
            }

            LanSubnetMask_Framework( mask );
        }

        /// <summary>Returns the subnet mask.</summary>
        /// <returns>Subnet mask</returns>
        private string LanSubnetMaskQuery()
        {
            return LanSubnetMaskQuery_Framework();
        }

        /// <summary>Returns the host name of the server.</summary>
        /// <returns>Host name</returns>
        private string LanHostNameQuery()
        {            
            // The host name comes from the local machine through DNS, not from
            // NetworkConfiguration like the other queries.
            return Dns.GetHostName();
        }

        /// <summary>Return the MAC address.</summary>
        /// <returns>MAC address</returns>
        private string LanMacAddressQuery()
        {
            return LanMacAddressQuery_Framework();
        }

        private static bool IsValidIPAddress( string ipAddress, bool isSubnetMask )
        {
            try
            {
                // IPAddress.Parse throws FormatException for text that is not an address and
                // ArgumentNullException for null. Only the first is caught, so a null parameter
                // escapes as an exception and not as a false result.
                IPAddress ip = IPAddress.Parse( ipAddress );

                if ( !isSubnetMask )
                {
                    byte[] bytes = ip.GetAddressBytes();

                    if ( ( bytes[ 0 ] >= 224 ) // Multicast addresses are not allowed in the assignment.
                        || ( bytes[ 0 ] == 127 ) ) // 127.x.x.x loopback addresses are not allowed
                    {
                        return false;
                    }
                }
            }
            catch ( FormatException ) // Invalid format
            {
                return false;
            }

            return true;
        }
        private static void LanAddress_Framework( string ipAddress )
        {
            // copy the currently running configuration, but cue it for the next boot
            NetworkConfiguration network = new NetworkConfiguration();
            NetworkConfiguration referenceConfiguration = new NetworkConfiguration();

            //If no error, create network configure object and copy all settings except
            // for ip address
            referenceConfiguration.Retrieve();

            network.IPAddress = string.Copy( ipAddress );
            // If the retrieved subnet or gateway is null, string.Copy throws ArgumentNullException
            // before Update runs, and nothing is saved.
            network.Subnet = string.Copy( referenceConfiguration.Subnet );
            network.Gateway = string.Copy( referenceConfiguration.Gateway );
            // DNS and WINS servers are cleared and DHCP is turned off on every change. Setting
            // just the address therefore also drops those servers and fixes the instrument to a
            // static address.
            network.DnsServer1 = null;
            network.DnsServer2 = null;
            network.WinsServer1 = null;
            network.WinsServer2 = null;
            network.Dhcp = false;

            // Save new LAN configuration
            network.Update();
        }

        /// <summary>
        /// The command handler's signature matches every setter. Each takes the raw string argument
        /// and throws InstrumentException when it is rejected.
        /// </summary>
        private delegate void LanCommandHandler( string ipAddress );
        private static string LanAddressQuery_Framework()
        {
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();

            networkConfiguration.Retrieve();

            return networkConfiguration.IPAddress;
        }

        private static void LanDefaultGateway_Framework( string ipGateway )
        {
            // copy the currently running configuration, but cue it for the next boot
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();
            NetworkConfiguration referenceConfiguration = new NetworkConfiguration();

            //If no error, create network configure object and copy all settings except
            // for ip gateway
            referenceConfiguration.Retrieve();

            // Only the gateway changes here; the address and subnet are read back and copied, and
            // DNS, WINS and DHCP are reset as they are for an address change.
            networkConfiguration.IPAddress = string.Copy( referenceConfiguration.IPAddress );
            networkConfiguration.Subnet = string.Copy( referenceConfiguration.Subnet );
            networkConfiguration.Gateway = string.Copy( ipGateway );
            networkConfiguration.DnsServer1 = null;
            networkConfiguration.DnsServer2 = null;
            networkConfiguration.WinsServer1 = null;
            networkConfiguration.WinsServer2 = null;
            networkConfiguration.Dhcp = false;

            // Save new LAN configuration
            networkConfiguration.Update();
        }

        private static string LanDefaultGatewayQuery_Framework()
        {
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();

            networkConfiguration.Retrieve();

            return networkConfiguration.Gateway;
        }

        private static void LanSubnetMask_Framework( string mask )
        {
            // copy the currently running configuration, but cue it for the next boot
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();
            NetworkConfiguration referenceConfiguration = new NetworkConfiguration();

            // If no error, create network configure object and copy all settings except
            // for subnet mask
            referenceConfiguration.Retrieve();

            // Only the mask changes here; the address and gateway are carried over from the
            // retrieved configuration.
            networkConfiguration.IPAddress = string.Copy( referenceConfiguration.IPAddress );
            networkConfiguration.Subnet = string.Copy( mask );
            networkConfiguration.Gateway = string.Copy( referenceConfiguration.Gateway );
            networkConfiguration.DnsServer1 = null;
            networkConfiguration.DnsServer2 = null;
            networkConfiguration.WinsServer1 = null;
            networkConfiguration.WinsServer2 = null;
            networkConfiguration.Dhcp = false;

            // Save new LAN configuration
            networkConfiguration.Update();
        }

        private static string LanSubnetMaskQuery_Framework()
        {
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();

            networkConfiguration.Retrieve();

            return networkConfiguration.Subnet;
        }

        private static string LanMacAddressQuery_Framework()
        {
            NetworkConfiguration networkConfiguration = new NetworkConfiguration();

            networkConfiguration.Retrieve();

            return networkConfiguration.MacAddress;
        }

        /// <summary>
        /// The query handler's signature returns the text of the reply, and every getter fits it.
        /// </summary>
        private delegate string LanQueryHandler();
    }
}
