#!/bin/bash
# Builds every part of the suite and its stand-ins.
set -e
cd "$(dirname "$0")/.."
dotnet build PrintRelease.sln -nologo -v q -clp:ErrorsOnly
# the spooler stand-in: libwinspool.so, the submit command, the spool folder and its registry value
make -s -C stubs/Spooler install
# the card-reader library stand-in (GemTagAPI.DLL): libGemTagAPI.so
make -s -C stubs/GemTag install
