// Files import both Landanix.Contracts and ...Xds.Models; the live view's own message type is meant.
global using LiveViewMessage = Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models.LiveViewMessage;
