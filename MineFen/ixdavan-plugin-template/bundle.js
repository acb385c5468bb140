/*
 * Tenant-portal module of the Ixdavan plugin: shows the signed-in organisation the links to its
 * ZVMs. The plugin generator puts the organisation-to-ZVM map in place of the map below (keyed by
 * organisation id, each ZVM as {name, id, ip}) and the VCD API version in place of its token.
 * Requests go through the portal's own HttpClient, which signs them in.
 */
define(["@angular/core", "@angular/common", "@angular/common/http", "@angular/router"],
    function (core, common, http, router) {
        "use strict";

        var pluginConfig = {OrgToZvmMap:{}};
        var apiVersion = "vcd_api_version";

        /* The organisation id is the last part of the session's link to its organisation. */
        function currentOrgId(session) {
            var orgLink = (session.link || []).filter(function (link) {
                return /vcloud\.org\+/.test(link.type);
            })[0];
            return orgLink ? orgLink.href.split("/").pop() : "";
        }

        function ZvmLinksComponent(httpClient) {
            var component = this;
            component.zvms = [];
            component.loaded = false;
            httpClient.get("/api/session", { headers: { Accept: "application/*+json;version=" + apiVersion } })
                .subscribe(function (session) {
                    component.zvms = pluginConfig.OrgToZvmMap[currentOrgId(session)] || [];
                    component.loaded = true;
                });
        }
        ZvmLinksComponent.parameters = [[http.HttpClient]];
        ZvmLinksComponent = core.Component({
            selector: "ixdavan-zvm-links",
            template:
                "<h2>Recovery managers</h2>" +
                "<ul><li *ngFor=\"let zvm of zvms\">" +
                "<a [href]=\"'https://' + zvm.ip\" target=\"_blank\" rel=\"noopener\">{{zvm.name}}</a></li></ul>" +
                "<p *ngIf=\"loaded && !zvms.length\">No recovery manager serves this organisation.</p>"
        })(ZvmLinksComponent);

        function IxdavanPluginModule() {
        }
        IxdavanPluginModule = core.NgModule({
            imports: [
                common.CommonModule,
                router.RouterModule.forChild([{ path: "", component: ZvmLinksComponent }])
            ],
            declarations: [ZvmLinksComponent]
        })(IxdavanPluginModule);

        return { IxdavanPluginModule: IxdavanPluginModule };
    });
