fx_version 'cerulean'
game 'gta5'

description 'DMV: vehicle registration and driving licences'

client_script 'client/Core.Vehicles.Client.net.dll'

files {
    'client/*.dll'
}
