#!/usr/bin/env python3
# Stand-in for the Artemis management server (a server that commands devices): makes the binary files of its data
# folder (tiny alert WAVs, update packages with version.txt and .sha256). Run again after changing a package or version.
import hashlib, io, math, os, struct, wave, zipfile

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")

# Alert files: 0.3 s tones, 8 kHz 8-bit mono PCM (the device reckons 8000 bytes a second), named "{fileId}-{name}".
TONES = {"101-sip1-alert.wav": 440, "102-sip2-alert.wav": 660, "103-email-alert.wav": 880,
         "201-remote-alert-1.wav": 520, "202-remote-alert-2.wav": 740}
os.makedirs(os.path.join(DATA, "files"), exist_ok=True)
for name, hz in TONES.items():
    with wave.open(os.path.join(DATA, "files", name), "wb") as w:
        w.setnchannels(1); w.setsampwidth(1); w.setframerate(8000)
        w.writeframes(bytes(128 + int(60 * math.sin(2 * math.pi * hz * i / 8000)) for i in range(2400)))

# Update packages: updates/{clientType}/version.txt, {file}, {file}.sha256 (bare lowercase hex, as the device compares).
SCRIPT = ('#!/bin/sh\n# Update script of the Artemis stand-in\'s package: installs nothing.\n'
          'echo "dalvefen stand-in package $(cat "$(dirname "$0")/../version.txt"): nothing to install"\n')
PACKAGES = {"BRIVAZO": ("dalvefen.zip", "1.0.1.0"), "OPRA": ("dalvefen.zip", "1.0.1.0"),
            "EmbeddedOsImage": ("cp3-embedded-os-image.zip", "3.2.2")}
for client_type, (file_name, version) in PACKAGES.items():
    folder = os.path.join(DATA, "updates", client_type)
    os.makedirs(folder, exist_ok=True)
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as z:
        def add(path, text, mode=0o644):
            info = zipfile.ZipInfo(path, (1980, 1, 1, 0, 0, 0)); info.external_attr = mode << 16
            z.writestr(info, text, zipfile.ZIP_DEFLATED)
        if client_type == "EmbeddedOsImage":
            add("cp3-embedded-os-image/version.txt", version + "\n")
        else:
            add("dalvefen/version.txt", version + "\n")
            add("dalvefen/Scripts/extract-and-update.sh", SCRIPT, 0o755)
    package = buffer.getvalue()
    open(os.path.join(folder, file_name), "wb").write(package)
    open(os.path.join(folder, file_name + ".sha256"), "w").write(hashlib.sha256(package).hexdigest() + "\n")
    open(os.path.join(folder, "version.txt"), "w").write(version + "\n")
