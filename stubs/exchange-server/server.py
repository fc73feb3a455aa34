#!/usr/bin/env python3
"""Stand-in Exchange server (a real one can't be had here) for IncrediMail Contact Converter's runs and tests.

It speaks exactly the protocol written at the top of stubs/Microsoft.Exchange.WebServices/ExchangeService.cs:
one HTTPS POST a call, Basic authentication with the one user it is started with (401 otherwise), one XML
element in and one out. Its mailbox starts as the JSON file holds it, if it exists, else with the root
"msgfolderroot" holding "inbox". As Exchange does, it refuses a contact in a folder whose class is not
IPF.Contact (or below it) with 400 ErrorCannotCreateContactInNonContactFolder. It logs one line a request with
its RequestServerVersion, and after each change writes the mailbox to the JSON file: each folder with its
path below the root, its class and its contacts' fields.
"""
import argparse
import base64
import itertools
import json
import os
import ssl
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

ids = itertools.count(1)
folders = {
    "msgfolderroot": {"Id": "msgfolderroot", "ParentId": None, "DisplayName": "Top of Information Store", "FolderClass": "IPF.Note", "Contacts": []},
    "inbox": {"Id": "inbox", "ParentId": "msgfolderroot", "DisplayName": "Inbox", "FolderClass": "IPF.Note", "Contacts": []},
}


def path(folder):
    if folder["ParentId"] is None:
        return ""
    parent = path(folders[folder["ParentId"]])
    return parent + "\\" + folder["DisplayName"] if parent else folder["DisplayName"]


def save():
    mailbox = [dict(folder, Path=path(folder)) for folder in folders.values()]
    with open(args.mailbox, "w") as out:
        json.dump(mailbox, out, indent=1)


def folder_element(folder):
    return ET.Element("Folder", {key: folder[key] for key in ("Id", "DisplayName", "FolderClass")})


def find_folders(request):
    found = ET.Element("Folders")
    parent = folders[request.get("ParentId")]
    found.extend(folder_element(folder) for folder in folders.values() if folder["ParentId"] == parent["Id"])
    return found


def get_folder(request):
    return folder_element(folders[request.get("Id")])


def create_folder(request):
    parent = folders[request.get("ParentId")]
    folder = {"Id": "folder%d" % next(ids), "ParentId": parent["Id"], "DisplayName": request.get("DisplayName", ""),
              "FolderClass": request.get("FolderClass", ""), "Contacts": []}
    folders[folder["Id"]] = folder
    save()
    return folder_element(folder)


def create_item(request):
    parent = folders[request.get("ParentId")]
    contact = request.find("Contact")
    if contact is None:
        raise KeyError("Contact")
    if not (parent["FolderClass"] + ".").startswith("IPF.Contact."):
        raise Refused("ErrorCannotCreateContactInNonContactFolder")
    item = {"Id": "item%d" % next(ids)}
    item.update((field.get("Name"), field.text or "") for field in contact.findall("Field"))
    parent["Contacts"].append(item)
    save()
    return ET.Element("Item", {"Id": item["Id"]})


class Refused(Exception):
    pass


operations = {"FindFolders": find_folders, "GetFolder": get_folder, "CreateFolder": create_folder, "CreateItem": create_item}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        self.operation = "-"
        if self.headers.get("Authorization") != "Basic " + base64.b64encode((args.user + ":" + args.password).encode()).decode():
            return self.answer(401, b"<Error>Unauthorized</Error>", {"WWW-Authenticate": 'Basic realm="Exchange"'})
        try:
            request = ET.fromstring(body)
            self.operation = request.tag
            reply = operations[request.tag](request)
        except KeyError as missing:
            return self.answer(404, ET.tostring(ET.Element("Error", {"NotFound": str(missing)})))
        except ET.ParseError:
            return self.answer(400, b"<Error>Bad request</Error>")
        except Refused as refusal:
            return self.answer(400, ET.tostring(ET.Element("Error", {"Code": str(refusal)})), reason=str(refusal))
        self.answer(200, ET.tostring(reply))

    def answer(self, status, body, headers={}, reason=None):
        self.send_response(status, reason)
        for name, value in dict(headers, **{"Content-Type": "text/xml; charset=utf-8", "Content-Length": str(len(body))}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def log_request(self, code="-", size="-"):
        sys.stderr.write('%s "%s" %s %s RequestServerVersion=%s\n' % (self.address_string(), self.requestline, code,
                                                                     self.operation, self.headers.get("RequestServerVersion")))
        sys.stderr.flush()


if __name__ == "__main__":
    options = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    options.add_argument("--port", type=int, required=True)
    options.add_argument("--user", required=True)
    options.add_argument("--password", required=True)
    options.add_argument("--mailbox", required=True, help="the JSON file the mailbox is written to")
    options.add_argument("--cert", required=True)
    options.add_argument("--key", required=True)
    args = options.parse_args()
    if os.path.exists(args.mailbox):
        with open(args.mailbox) as mailbox:
            folders = {folder["Id"]: folder for folder in json.load(mailbox)}
        ids = itertools.count(len(folders) + sum(len(folder["Contacts"]) for folder in folders.values()))
    save()
    server = HTTPServer(("127.0.0.1", args.port), Handler)
    tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    tls.load_cert_chain(args.cert, args.key)
    server.socket = tls.wrap_socket(server.socket, server_side=True)
    sys.stderr.write("Exchange stand-in serving https://localhost:%d/EWS/Exchange.asmx\n" % args.port)
    sys.stderr.flush()
    server.serve_forever()
