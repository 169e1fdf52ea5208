#!/bin/bash
# Builds every part of the suite and its stand-ins.
set -e
cd "$(dirname "$0")/.."
dotnet build PrintRelease.sln -nologo -v q -clp:ErrorsOnly
