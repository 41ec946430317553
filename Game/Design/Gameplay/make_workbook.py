#!/usr/bin/env python3
"""Writes Game/Data/Design/Gameplay.xlsx, the game's tables, from the text sheets beside it.

Each <SheetName>.tsv in this folder is one sheet of the workbook, named as the file: tab-separated,
UTF-8, the first line holds the column names. A cell that reads as a number is written as a
number, TRUE/FALSE as a boolean, an empty cell is left out, anything else is text.

To add or change a table, edit or add a .tsv here, then run (python3, standard library only):

    python3 Game/Design/Gameplay/make_workbook.py

and commit both the .tsv files and the .xlsx. The output is the same bytes for the same sheets.
"""
import os
import re
import zipfile
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
OUTPUT = os.path.join(HERE, "..", "..", "Data", "Design", "Gameplay.xlsx")
NUMBER = re.compile(r"^-?\d+(\.\d+)?$")


def column_name(index):
    name = ""
    index += 1
    while index:
        index, rest = divmod(index - 1, 26)
        name = chr(65 + rest) + name
    return name


def read_sheets():
    sheets = []
    for file_name in sorted(os.listdir(HERE)):
        if file_name.endswith(".tsv"):
            with open(os.path.join(HERE, file_name), encoding="utf-8") as f:
                rows = [line.rstrip("\r\n").split("\t") for line in f if line.strip("\r\n")]
            sheets.append((file_name[:-4], rows))
    return sheets


def sheet_xml(rows, strings):
    out = []
    for r, row in enumerate(rows, 1):
        cells = []
        for c, value in enumerate(row):
            ref = column_name(c) + str(r)
            if value == "":
                continue
            if NUMBER.match(value):
                cells.append('<c r="%s"><v>%s</v></c>' % (ref, value))
            elif value in ("TRUE", "FALSE"):
                cells.append('<c r="%s" t="b"><v>%d</v></c>' % (ref, value == "TRUE"))
            else:
                if value not in strings:
                    strings[value] = len(strings)
                cells.append('<c r="%s" t="s"><v>%d</v></c>' % (ref, strings[value]))
        out.append('<row r="%d">%s</row>' % (r, "".join(cells)))
    return ('<?xml version="1.0" encoding="UTF-8" standalone="yes"?>\n'
            '<worksheet xmlns="http://schemas.openxmlformats.org/spreadsheetml/2006/main">'
            '<sheetData>%s</sheetData></worksheet>' % "".join(out))


def main():
    sheets = read_sheets()
    strings = {}
    files = []
    for i, (name, rows) in enumerate(sheets, 1):
        files.append(("xl/worksheets/sheet%d.xml" % i, sheet_xml(rows, strings)))
    ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
    pkg = "http://schemas.openxmlformats.org/package/2006/relationships"
    head = '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>\n'
    content_types = (head + '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">'
                     '<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>'
                     '<Default Extension="xml" ContentType="application/xml"/>'
                     '<Override PartName="/xl/workbook.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"/>'
                     '<Override PartName="/xl/sharedStrings.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml"/>'
                     + "".join('<Override PartName="/xl/worksheets/sheet%d.xml" ContentType="application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"/>' % i
                               for i in range(1, len(sheets) + 1))
                     + '</Types>')
    root_rels = (head + '<Relationships xmlns="%s"><Relationship Id="rId1" Type="%s/officeDocument" Target="xl/workbook.xml"/></Relationships>' % (pkg, rel))
    workbook = (head + '<workbook xmlns="%s" xmlns:r="%s"><sheets>%s</sheets></workbook>' % (
        ns, rel, "".join('<sheet name="%s" sheetId="%d" r:id="rId%d"/>' % (escape(name, {'"': "&quot;"}), i, i)
                         for i, (name, _) in enumerate(sheets, 1))))
    workbook_rels = (head + '<Relationships xmlns="%s">%s<Relationship Id="rId%d" Type="%s/sharedStrings" Target="sharedStrings.xml"/></Relationships>' % (
        pkg, "".join('<Relationship Id="rId%d" Type="%s/worksheet" Target="worksheets/sheet%d.xml"/>' % (i, rel, i)
                     for i in range(1, len(sheets) + 1)), len(sheets) + 1, rel))
    ordered = sorted(strings, key=strings.get)
    shared = (head + '<sst xmlns="%s" count="%d" uniqueCount="%d">%s</sst>' % (
        ns, len(ordered), len(ordered), "".join('<si><t xml:space="preserve">%s</t></si>' % escape(s) for s in ordered)))
    files = [("[Content_Types].xml", content_types), ("_rels/.rels", root_rels), ("xl/workbook.xml", workbook),
             ("xl/_rels/workbook.xml.rels", workbook_rels), ("xl/sharedStrings.xml", shared)] + files
    os.makedirs(os.path.dirname(OUTPUT), exist_ok=True)
    with zipfile.ZipFile(OUTPUT, "w", zipfile.ZIP_DEFLATED) as z:
        for name, text in files:
            info = zipfile.ZipInfo(name, date_time=(1980, 1, 1, 0, 0, 0))
            info.compress_type = zipfile.ZIP_DEFLATED
            z.writestr(info, text.encode("utf-8"))
    print("%s: %d sheets" % (os.path.normpath(OUTPUT), len(sheets)))


if __name__ == "__main__":
    main()
