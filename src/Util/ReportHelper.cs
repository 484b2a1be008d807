/*
 * Writes a diagnosis report as a single HTML file: a header with program version and test start
 * and end times, then the test results as a collapsible tree. Icons are embedded as data URIs and
 * the tree script and styles are inlined, so the file needs no other resources. Generate
 * concatenates the parts in order and lets the root TestTreeEntry render the list items. The
 * closing script call then turns the nested lists into foldable branches.
 */
using System;
using System.IO;
using System.Reflection;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Util;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    static class ReportHelper
    {
        /// <summary>
        /// Bullet icon drawn beside every list item by the tree CSS.
        /// </summary>
        private static readonly string ListImg = "data:image/gif;base64,R0lGODlhDgAOAPAAAFRWVPz+/CH5BAAAAAAALAAAAAAOAA4AAAIWjI+py20AXYBAUnmu040nv4CKiJVHAQA7";
        /// <summary>
        /// Folder icon for collapsed branches, used both in the CSS and by the script when a branch
        /// closes.
        /// </summary>
        private static readonly string ClosedImg = "data:image/gif;base64,R0lGODlhEQAMAPUAACAQECAgEDAoIEA4MFBAQFBQQGBQUGBgUHBgUHBwYJBwIKB4IIBwYIB4cLCAEL2UELCAIJCIcMCIENCQEMCYINCYINCgIOCYIOCgIOCgMOCoMOCwMPCoMOC4UPCwQPC4QPC4UPDAUPDAYPDIYPDIcPDQYPDQcP/QcP/YcJCIgJmZmaCQgLCgkLCokNfTv//YgP/ggPDgkP/gkP/okPDgoP/ooPDosP/woPDwsP/wsNXSyf/wwOvp4/bx5P///wAAACH5BAAAAAAALAAAAAARAAwAAAaKQF+vRSTyfMiksmXL5XAxlktJZVmv1pV2q0OyduCdszaTvU4kEQOpEj9vZdipFAJV1r6VmyyDoUojIBoPCEh6ODc1fX+BHhoSBoZjiyYjIR4cGA4EhjZkfpUhHxwZFw4DSCk2M6CWoxoXEwsCSBE0Jh0bGhYUFBAQDgsKAbUNCQcFAwIBAM3OAD5BADs=";
        /// <summary>
        /// Folder icon for expanded branches, used only by the script, which swaps it in as a
        /// branch opens.
        /// </summary>
        private static readonly string OpenImg = "data:image/gif;base64,R0lGODlhEQAMAPYAABAQECAQECAYEDAgIDAwIEA4MGBIIFBIQF5ZWWBYQHZnSXBgUIBoIJBwIKB4IIBwUIB4YLCAEJCAYJKEa5CIcMCIEMCQAMyZANCQEOCgIOCgMPCoMPCwMNCoUNCwcPC4QPDAQP/AUP/IUP/QUP/MZv/YYP/QcP/YcJCIgJqQipmZmaCQgLCggLCgkLCokLm4w8CwkMC4kNDAgNDAkMfDusrGt+DIgPDQgPDYgP/YgODQoP/ggPDgkP/gkPDooP/ooPDwoP/woPDwsMbDyv///wAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACH5BAAAAAAALAAAAAARAAwAAAeXgERELoSENIKIiYM6QkJBPy01ioktQI4/PycqK5wrFJQ+jz85JaWmn4gqPpgwMIQsLJ0rKJ8rPD82Lju7vDsnJx0pRLY9LjEnpiUjIh8aCkPDOLk7JqYiIB8cDBOCKzcuMyckJCIh2RsYBi+CKDK65NccGxkYDAiIFC0eF/wWFRERHDQwMAOfBAgPFiQ4UIDAAAEAAiAKBAA7";

        // This is borrowed from http://www.dynamicdrive.com/dynamicindex1/treemenu/index.htm
        private static readonly string DdTreeCss = string.Format(@"<style>.treeview ul{{margin:0;padding:0;}}.treeview li{{background:#FFF url({0}) no-repeat left top;list-style-type:none;padding-left:22px;margin-bottom:3px;}}.treeview li.submenu{{background:#FFF url({1}) no-repeat left 1px;cursor:pointer!important;}}.treeview li.submenu ul{{display:none;}}.treeview .submenu ul li{{cursor:default;}}</style>", 
            ListImg, ClosedImg);

        /// <summary>
        /// Tree menu script with both folder icons spliced in. createTree marks each nested list's
        /// parent item as a submenu and, on click, toggles its display, rel attribute and folder
        /// icon. With the persistence flag true, it restores and saves open branches in a cookie.
        /// flatten opens all lists when its mode is 'expand' and closes them for any other value.
        /// </summary>
        private static readonly string DdTreeJs = @"<script>
/***********************************************
* Simple Tree Menu- © Dynamic Drive DHTML code library (www.dynamicdrive.com)
* This notice MUST stay intact for legal use
* Visit Dynamic Drive at http://www.dynamicdrive.com/ for full source code
***********************************************/
var persisteduls=new Object;var ddtreemenu=new Object;ddtreemenu.closefolder='" + ClosedImg + @"';ddtreemenu.openfolder='" + OpenImg + @"';ddtreemenu.createTree=function(e,t,n){var r=document.getElementById(e).getElementsByTagName('ul');if(typeof persisteduls[e]=='undefined')persisteduls[e]=t==true&&ddtreemenu.getCookie(e)!=''?ddtreemenu.getCookie(e).split(','):'';for(var i=0;i<r.length;i++)ddtreemenu.buildSubTree(e,r[i],i);if(t==true){var s=typeof n=='undefined'?1:parseInt(n);ddtreemenu.dotask(window,function(){ddtreemenu.rememberstate(e,s)},'unload')}};ddtreemenu.buildSubTree=function(e,t,n){t.parentNode.className='submenu';if(typeof persisteduls[e]=='object'){if(ddtreemenu.searcharray(persisteduls[e],n)){t.setAttribute('rel','open');t.style.display='block';t.parentNode.style.backgroundImage='url('+ddtreemenu.openfolder+')'}else t.setAttribute('rel','closed')}else if(t.getAttribute('rel')==null||t.getAttribute('rel')==false)t.setAttribute('rel','closed');else if(t.getAttribute('rel')=='open')ddtreemenu.expandSubTree(e,t);t.parentNode.onclick=function(e){var n=this.getElementsByTagName('ul')[0];if(n.getAttribute('rel')=='closed'){n.style.display='block';n.setAttribute('rel','open');t.parentNode.style.backgroundImage='url('+ddtreemenu.openfolder+')'}else if(n.getAttribute('rel')=='open'){n.style.display='none';n.setAttribute('rel','closed');t.parentNode.style.backgroundImage='url('+ddtreemenu.closefolder+')'}ddtreemenu.preventpropagate(e)};t.onclick=function(e){ddtreemenu.preventpropagate(e)}};ddtreemenu.expandSubTree=function(e,t){var n=document.getElementById(e);var r=t;r.style.display='block';r.parentNode.style.backgroundImage='url('+ddtreemenu.openfolder+')';while(r!=n){if(r.tagName=='UL'){r.style.display='block';r.setAttribute('rel','open');r.parentNode.style.backgroundImage='url('+ddtreemenu.openfolder+')'}r=r.parentNode}};ddtreemenu.flatten=function(e,t){var n=document.getElementById(e).getElementsByTagName('ul');for(var r=0;r<n.length;r++){n[r].style.display=t=='expand'?'block':'none';var i=t=='expand'?'open':'closed';n[r].setAttribute('rel',i);n[r].parentNode.style.backgroundImage=t=='expand'?'url('+ddtreemenu.openfolder+')':'url('+ddtreemenu.closefolder+')'}};ddtreemenu.rememberstate=function(e,t){var n=document.getElementById(e).getElementsByTagName('ul');var r=new Array;for(var i=0;i<n.length;i++){if(n[i].getAttribute('rel')=='open')r[r.length]=i}if(r.length==0)r[0]='none open';ddtreemenu.setCookie(e,r.join(','),t)};ddtreemenu.getCookie=function(e){var t=new RegExp(e+'=[^;]+','i');if(document.cookie.match(t))return document.cookie.match(t)[0].split('=')[1];return''};ddtreemenu.setCookie=function(e,t,n){var r=new Date;var i=r.setDate(r.getDate()+parseInt(n));document.cookie=e+'='+t+'; expires='+r.toGMTString()+'; path=/'};ddtreemenu.searcharray=function(e,t){var n=false;for(var r=0;r<e.length;r++){if(e[r]==t){n=true;e.shift();break}}return n};ddtreemenu.preventpropagate=function(e){if(typeof e!='undefined')e.stopPropagation();else event.cancelBubble=true};ddtreemenu.dotask=function(e,t,n){var n=window.addEventListener?n:'on'+n;if(e.addEventListener)e.addEventListener(n,t,false);else if(e.attachEvent)e.attachEvent(n,t)}</script>";

        /// <summary>
        /// Builds the page in memory and writes it with File.WriteAllText, replacing any existing
        /// file; its default UTF-8 encoding matches the meta charset. Resource strings and ToHtml
        /// output are inserted as they are, without HTML escaping.
        /// </summary>
        public static void Generate(string outputFilename, TestTreeEntry rootEntry)
        {
            var output = "<html>\n";
            output += "<head>\n";
            output += "<meta content=\"text/html; charset=utf-8\" http-equiv=\"content-type\">\n";
            output += "<title>Diagnosis Report - Mobile Obdario Config Tool</title>\n";
            output += DdTreeCss + "\n";
            // Background colours for elements with class fail, success or warning.
            output += "<style>.fail { background: #FFA3A3; } .success { background: #A7FFA7; } .warning { background: #FFB77C; }</style>\n";
            output += DdTreeJs + "\n";
            output += "</head>\n";
            output += "<body>\n";
            output += $"<h1>{Resources.ReportTitle}</h1>\n";
            output += $"<h2>{Resources.ReportMeta}</h2>\n";
            // Each localized resource serves as the format string, so the value appears wherever
            // that resource has {0}.
            output += string.Format(Resources.Version, VersionHelper.GetFileVersion(Assembly.GetExecutingAssembly())) + "<br/>\n";
            output += string.Format(Resources.TestStartedAt, rootEntry.TestStart) + "<br/>\n";
            output += string.Format(Resources.TestFinishedAt, rootEntry.TestEnd) + "<br/>\n";
            output += $"<h2>{Resources.ReportResults}</h2>\n";
            // The collapse link passes 'contact', which flatten treats like any non-'expand' mode,
            // so all branches collapse.
            output += $"<a href=\"javascript: ddtreemenu.flatten('treeview', 'expand')\">{Resources.ExpandAll}</a> | ";
            output += $"<a href=\"javascript: ddtreemenu.flatten('treeview', 'contact')\">{Resources.CollapseAll}</a>\n";
            // The id must match the 'treeview' passed to createTree and flatten.
            output += "<ul id=\"treeview\" class=\"treeview\">\n";
            output += rootEntry.ToHtml();
            output += "</ul>\n";
            // Runs after the list markup so getElementById finds it; false turns cookie
            // persistence off, so every load starts with all submenus hidden by the CSS.
            output += "<script>ddtreemenu.createTree('treeview', false);</script>";
            output += "</body>\n";
            output += "</html>";

            File.WriteAllText(outputFilename, output);
        }
    }
}
